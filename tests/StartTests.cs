/*
 * Checks, through the shared app fixture, that startup leaves the dashboard visible and the
 * service running, and that the local API answers a PING with PONG.
 */
using ESigner.ClientApp;
using Xunit;

namespace ESigner.Tests
{
    [Collection("app")]
    public class StartTests
    {
        private readonly AppFixture _app;

        public StartTests(AppFixture app) => _app = app;

        [Fact]
        public void StartShowsDashboardAndLocalServerAnswersPing()
        {
            Assert.True(_app.Ui(() => _app.Dashboard.Visible));
            Assert.True(_app.Service.IsRunning);

            var answer = LocalApi.Send(new { type = "PING", requestId = "r1" });

            Assert.Equal("PONG", (string)answer["type"]);
            // The reply must carry back the same requestId that was sent with the PING.
            Assert.Equal("r1", (string)answer["requestId"]);

            // A browser page of the hub's site may connect; a page of another site may not.
            Assert.Equal("PONG", (string)LocalApi.Send(new { type = "PING" }, World.HubUrl)["type"]);
            Assert.ThrowsAny<Exception>(() => LocalApi.Send(new { type = "PING" }, "http://other.example"));
        }
    }
}
