/*
 * Holds the ForceSoftwareRendering install parameter, read either from an installer InstallContext
 * or from a saved-state dictionary under the key in Keys.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;

namespace Dravonix
{
	public class CustomParameters
	{
		public CustomParameters(InstallContext installContext)
		{
			_forceSoftwareRenderingParameter = installContext.Parameters["ForceSoftwareRendering"];
		}

		/// <summary>
		/// When the saved state lacks the key, the parameter stays null.
		/// </summary>
		public CustomParameters(System.Collections.IDictionary savedState)
		{
			if (savedState.Contains(Keys.ForceSoftwareRendering))
			{
				_forceSoftwareRenderingParameter = (string)savedState[Keys.ForceSoftwareRendering];
			}
		}

		private string _forceSoftwareRenderingParameter;
		public string ForceSoftwareRenderingParameter
		{
			get { return _forceSoftwareRenderingParameter; }
		}

		public class Keys
		{
			public const string ForceSoftwareRendering = "ForceSoftwareRendering";
		}
	}
}
