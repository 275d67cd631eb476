/*
 * Checks InterProcessThemeClient and MonitoringHandler by their returned values: a previous
 * instance is reported and answers pong, while its pipe name, process id and hash come back empty
 * or zero.
 */
using System;
using MailClient.Interop;
using Xunit;

namespace MailClient.Tests
{
    public class ThemeEditorTests
    {
        [Fact]
        public void ClientTalksToPreviousInstanceAndHandlerKeepsLastChange()
        {
            Assert.True(InterProcessThemeClient.PreviousInstanceExists());
            Assert.Equal(string.Empty, InterProcessThemeClient.GetPipeName());

            var editor = InterProcessThemeClient.ConnectToPreviousInstance();
            Assert.Equal("pong", editor.Ping());
            Assert.Equal(0, editor.ProcessId());
            editor.Activate();
            Assert.Equal(string.Empty, editor.GetInstanceHash());

            // Taken before construction so the constructor's LastChange can be bounded; the reset
            // to MinValue then shows UpdateLastChange writes the current time.
            var before = DateTime.Now;
            var handler = new MonitoringHandler();
            Assert.InRange(handler.LastChange, before, DateTime.Now);
            handler.LastChange = DateTime.MinValue;
            handler.UpdateLastChange();
            Assert.InRange(handler.LastChange, before, DateTime.Now);
        }
    }
}
