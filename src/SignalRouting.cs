/*
 * Groups switches and reflected route handlers so that one call opens or closes a whole signal
 * path. Bind and Init pass through to every member in array order, switches before handlers. Both
 * arrays start empty, so an unconfigured route does nothing. Settling is chosen per switch or
 * handler by SettleIndividually, and once for the whole group by settleNow.
 */
using Agilent.Physics.Logical;
using Agilent.Physics.Timing;

namespace HADS
{
    public class SignalRouting : LogicalMeasHW
    {
        public SpecifiedValueSwitch[] RouteSwitches;
        public RoutingHandler[] RouteHandlers;
        public bool SettleIndividually;
        public int SettlingInMillisecs;

        public SignalRouting()
        {

            SettleIndividually = false;
            SettlingInMillisecs = 0;
            RouteSwitches = new SpecifiedValueSwitch[0];//Empty array for SpecifiedValueSwitches
            RouteHandlers = new RoutingHandler[0];

        }

        public override void Bind(HardwareManager hwMgr)
        {
            int i;
            for (i = 0; i < RouteSwitches.Length; i++)
            {
                RouteSwitches[i].Bind(hwMgr);
            }

            for (i = 0; i < RouteHandlers.Length; i++)
            {
                RouteHandlers[i].Bind(hwMgr);
            }
        }

        public override void Init()
        {
            int i;

            for (i = 0; i < RouteSwitches.Length; i++)
            {
                RouteSwitches[i].Init();
            }

            for (i = 0; i < RouteHandlers.Length; i++)
            {
                RouteHandlers[i].Init();
            }
        }

        public void EnableRoute(bool arg)
        {
            EnableRoute(arg, false);
        }

        public void EnableRoute(bool arg, bool settleNow)
        {
            int i;
            // True closes the switches and false opens them.
            BasicSwitch.PositionEnum switchPos = BasicSwitch.PositionEnum.Closed;
            if (arg == false)
            {
                switchPos = BasicSwitch.PositionEnum.Opened;
            }

            for (i = 0; i < RouteSwitches.Length; i++)
            {
                // SettleIndividually is passed on as each switch's settleNow argument.
                if (SettleIndividually == true)
                {
                    RouteSwitches[i].SetSwitchPosition(switchPos, true);
                }
                else
                {
                    RouteSwitches[i].SetSwitchPosition(switchPos, false);
                }
            }

            for (i = 0; i < RouteHandlers.Length; i++)
            {
                RouteHandlers[i].EnableRoute(arg);
                // Per-handler settling uses the handler's own SettlingInMillisecs, so 250 becomes
                // 0.25 s.
                if (SettleIndividually == true)
                {
                    FlushIoBuffers();
                    SystemTimer.Tarry(RouteHandlers[i].SettlingInMillisecs / 1000.0);
                }
            }

            // The group wait runs after every member has been switched, whatever
            // SettleIndividually is, and only when settleNow is set; the one-argument overload
            // never waits here.
            if (settleNow == true)
            {
                FlushIoBuffers();
                SystemTimer.Tarry(SettlingInMillisecs / 1000.0);
            }
        }
    }
}
