/*
 * Covers switches, a mux and a DAC on the "routing" rig that are set through named hardware and
 * named set functions. Each test starts a fresh rig with Rig.Start, drives a routing object, the
 * input-switch bypass or a single handler, and checks what was written by reading latch values
 * back through GetLatch. Route collects the five route latches in a fixed order so one array
 * comparison covers a whole route state. Handler builds an unbound RoutingHandler, and the tests
 * call Bind on it before EnableRoute.
 */
using System;
using HADS;
using Xunit;

namespace HADS.Tests
{
    /// <summary>Switches, muxes and DACs driven by name.</summary>
    public class SwitchMuxDacTests
    {
        [Fact]
        public void SignalRoutingSetsItsSwitchesAndCallsItsNamedMethods()
        {
            HardwareManager hwMgr = Rig.Start("routing");
            SignalRouting routing = (SignalRouting)hwMgr.GetHardware("SignalRouting");
            // Init opens the switches: the given open code, and for negative logic the swapped default.
            Assert.Equal(2ul, hwMgr.GetLatch("RouteSwitchA_0").Value);
            Assert.Equal(1ul, hwMgr.GetLatch("RouteSwitchB_0").Value);

            routing.EnableRoute(true);
            // Enabling writes switch A 5, switch B 6, mux 2, DAC 40000 and path switch 1, in the
            // order Route returns them.
            Assert.Equal(new ulong[] { 5, 6, 2, 40000, 1 }, Route(hwMgr));

            routing.EnableRoute(false);
            // Disabling puts both switches back to their open codes, 2 and 1, and writes zero to
            // the mux, DAC and path switch.
            Assert.Equal(new ulong[] { 2, 1, 0, 0, 0 }, Route(hwMgr));
        }

        [Fact]
        public void InputSwitchBypassReadsTheSwitchPositionFromItsStatusBits()
        {
            HardwareManager hwMgr = Rig.Start("routing");
            InputSwitchBypass bypass = (InputSwitchBypass)hwMgr.GetHardware("InputSwitchBypass");
            FECapabilitiesContainer caps = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
            ManagedLatch status = hwMgr.GetLatch("InputSwitchBypassStatus_0");
            Assert.True(bypass.LowBandSwitchBypass);                        // status 0x10: switch A normally closed
            Assert.True(caps.LowBandSwitchBypassPresent);
            Assert.Equal(1ul, hwMgr.GetLatch("InputSwitchBypass_0").Value); // negative logic, opened
            Assert.True(bypass.BypassRouted);

            status.Set(0x30);                                               // both normally closed: invalid
            bypass.Init();
            Assert.False(bypass.LowBandSwitchBypass);
            Assert.False(caps.LowBandSwitchBypassPresent);
            // With 0x20 alone only one switch is normally closed, so Init finds the bypass again.
            status.Set(0x20);
            bypass.Init();
            Assert.True(bypass.LowBandSwitchBypass);
            Assert.True(bypass.SwitchStateValid());
            // No Init follows, so SwitchStateValid reads the status latch each time it is called.
            status.Set(0x0);
            Assert.False(bypass.SwitchStateValid());

            // Closing writes 0 to the negative-logic latch, and BypassRouted then turns false.
            bypass.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            Assert.Equal(0ul, hwMgr.GetLatch("InputSwitchBypass_0").Value);
            Assert.False(bypass.BypassRouted);
        }

        [Fact]
        public void RoutingHandlerRefusesWhatItCannotFindAndMuxAndDacClampTheirCodes()
        {
            HardwareManager hwMgr = Rig.Start("routing");
            BasicMux mux = (BasicMux)hwMgr.GetHardware("RouteMux");
            Dac16Bit dac = (Dac16Bit)hwMgr.GetHardware("RouteLevelDac");

            // Bind throws a plain Exception whose message names the missing piece: unknown
            // hardware, a set function the type lacks, or an enum field that is not defined.
            Assert.Contains("Failed to get Absent hardware", Assert.Throws<Exception>(() => Handler("HADS.BasicMux", "Absent", "set_CurrentMuxValue", "1").Bind(hwMgr)).Message);
            Assert.Contains("Failed to get SetFunction", Assert.Throws<Exception>(() => Handler("HADS.BasicMux", "RouteMux", "Select", "1").Bind(hwMgr)).Message);
            Assert.Contains("Undefined enum field", Assert.Throws<Exception>(() => Handler("HADS.BasicSwitch", "RoutePathSwitch", "set_SwitchPosition", "HADS.BasicSwitch+PositionEnum.Halfway").Bind(hwMgr)).Message);
            // Marking the handler Optional lets Bind accept hardware that is absent, and
            // EnableRoute then writes nothing.
            RoutingHandler optional = Handler("HADS.BasicMux", "Absent", "set_CurrentMuxValue", "1");
            optional.Optional = true;
            optional.Bind(hwMgr);
            optional.EnableRoute(true);                                     // absent and optional: nothing happens

            // Values out of range are clamped: the mux keeps 3 out of 7, and the DAC keeps 65535,
            // the largest 16-bit code, out of 70000.
            mux.CurrentMuxValue = 7;
            dac.CurrentDacValue = 70000;
            Assert.Equal(3, mux.CurrentMuxValue);
            Assert.Equal(65535, dac.CurrentDacValue);
        }

        private static ulong[] Route(HardwareManager hwMgr)
        {
            return new[] {
                hwMgr.GetLatch("RouteSwitchA_0").Value, hwMgr.GetLatch("RouteSwitchB_0").Value,
                hwMgr.GetLatch("RouteMux_0").Value, hwMgr.GetLatch("RouteLevelDac_0").Value,
                hwMgr.GetLatch("RoutePathSwitch_0").Value };
        }

        /// <summary>
        /// EnabledValue is text that is parsed by the handler's type; an enum is written as
        /// "Namespace.Type+Nested.Field", while DisabledValue is always "0".
        /// </summary>
        private static RoutingHandler Handler(string type, string hardware, string function, string enabled)
        {
            RoutingHandler handler = new RoutingHandler();
            handler.Name = "TestHandler";
            handler.RouteType = type;
            handler.HardwareName = hardware;
            handler.SetFunction = function;
            handler.EnabledValue = enabled;
            handler.DisabledValue = "0";
            return handler;
        }
    }
}
