/*
 * Starts the VDP Aux service through the shared ServiceStartingState logic, passing
 * InitialiseAddinState and WaitForLBandState as its two follow-on states;
 * EnsureAlgorithmsServicesState names this state in its own base call.
 */
using System.Diagnostics.CodeAnalysis;
using Lorlerix.API.Tools.StateMachine;
using Lorlerix.LD6.Infrastructure;
using Lorlerix.Utils;

namespace Lorlerix.LD6.StateMachine.AlgoState
{
    public class EnsureVDPAuxServicesState : ServiceStartingState<EnsureVDPAuxServicesState>
    {
        public EnsureVDPAuxServicesState()
            : base("Ensure VDP Aux Service", DeviceType.VDPAux, InitialiseAddinState.Instance, WaitForLBandState.Instance)
        {
        }
    }
}
