/*
 * Holds the arguments of one TrackPosition call so that a form event, such as HandleDestroyed, can
 * later save that form's position with them.
 */
using System;
using System.Windows.Forms;


using IXMETRA;

namespace IXMETRA
{
	public class FormTracker
	{
		string appName;
		string positionName;
		Form form;
		Form  withRespectTo;

		public FormTracker(string _appName,string _positionName,Form _form,Form _withRespectTo)
		{
			appName=_appName;
			positionName=_positionName;
			form=_form;
			withRespectTo=_withRespectTo;
		}

		public void EndTrack(object sender,EventArgs args)
		{
			Dialog.EndTrackPosition(appName,positionName,form,withRespectTo);
		}
	}
}
