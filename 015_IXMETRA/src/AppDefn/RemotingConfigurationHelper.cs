using System;

namespace IXMETRA.AppDefn
{
   /// <summary>
   /// Counterpart of RemotingConfiguration.RegisterWellKnownServiceType for the exporters.
   /// </summary>
   public static class RemotingConfigurationHelper
   {
      /// <summary>
      /// .NET Remoting keeps a well-known service registration for the life of the application
      /// domain and offers no way to withdraw it; the service stops answering once its channel is
      /// unregistered, which the exporter does first. So there is nothing more to undo here.
      /// </summary>
      public static void UnregisterWellKnownServiceType(Type type, string objectUri)
      {
      }
   }
}
