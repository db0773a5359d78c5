/*
 * Checks DnsUpdater against a local TestServer. The tests cover which lookup replies yield an
 * address and how update replies map to true, to false or to an exception with a German message.
 * They also check how WebException statuses become text. Each test creates and disposes its own
 * server, so replies set in one test never reach another.
 */
using System;
using System.Net;
using Xunit;

namespace TwoDnsClient.Tests
{
    public class DnsUpdaterTests
    {
        [Fact]
        public void ExactIpReplyGivesAddress()
        {
            using (TestServer server = new TestServer())
            {
                DnsUpdater updater = server.CreateUpdater();
                Assert.Equal(IPAddress.Parse("203.0.113.5"), updater.GetPublicIPAddress());
                // CurrentPublicIP holds the address that the last lookup returned.
                Assert.Equal(IPAddress.Parse("203.0.113.5"), updater.CurrentPublicIP);
            }
        }

        /// <summary>
        /// A JSON reply with an extra field and a reply without any address both give
        /// IPAddress.None rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("{\"IP\": \"203.0.113.5\", \"Port\": 80}")]
        [InlineData("keine Adresse")]
        public void OtherReplyGivesNone(string reply)
        {
            using (TestServer server = new TestServer())
            {
                server.IpReply = reply;
                Assert.Equal(IPAddress.None, server.CreateUpdater().GetPublicIPAddress());
            }
        }

        [Fact]
        public void GoodReplyReturnsTrueAndOtherReplyFalse()
        {
            using (TestServer server = new TestServer())
            {
                DnsUpdater updater = server.CreateUpdater();
                DateTime before = DateTime.Now;
                Assert.True(updater.UpdateIpAddress("host.example", "user", "secret", IPAddress.Parse("203.0.113.5")));
                // LastUpdate must be no earlier than the time taken just before the call.
                Assert.True(updater.LastUpdate >= before);
                // The server records the Basic user name and the query, so this shows the hostname
                // and IP travel in the query string and the credentials in the Authorization
                // header.
                Assert.Equal("user ?hostname=host.example&ip=203.0.113.5", server.Updates[0]);

                // A nochg reply for an address that is already registered gives false, not an
                // exception.
                server.UpdateReply = "nochg 203.0.113.5";
                Assert.False(updater.UpdateIpAddress("host.example", "user", "secret", IPAddress.Parse("203.0.113.5")));
            }
        }

        /// <summary>
        /// Each row sets the reply body, the HTTP status and the password: a nohost body, a wrong
        /// password (the server then answers 401), or a 403, 408 or 500 status. Every row must
        /// throw UpdateException with the listed text, and for 500 the status description is passed
        /// through.
        /// </summary>
        [Theory]
        [InlineData("nohost", 200, "secret", "Hostname unbekannt")]
        [InlineData("", 200, "falsch", "Benutzername/Kennwort falsch")]
        [InlineData("", 403, "secret", "Aktion verboten")]
        [InlineData("", 408, "secret", "Zeitüberschreitung")]
        [InlineData("", 500, "secret", "Internal Server Error")]
        public void FailedUpdateThrowsGermanText(string reply, int status, string password, string message)
        {
            using (TestServer server = new TestServer())
            {
                server.UpdateReply = reply;
                server.UpdateStatus = status;
                DnsUpdater.UpdateException e = Assert.Throws<DnsUpdater.UpdateException>(() =>
                    server.CreateUpdater().UpdateIpAddress("host.example", "user", password, IPAddress.Parse("203.0.113.5")));
                Assert.Equal(message, e.Message);
            }
        }

        [Fact]
        public void ErrorTextWithoutResponse()
        {
            // Without a response the text comes from the WebException status: a failed name
            // resolution has its own German text, while ConnectFailure falls back to the enum
            // name.
            Assert.Equal("Hostname konnte nicht aufgelöst werden", DnsUpdater.GetErrorTextFromWebException(
                new WebException("x", null, WebExceptionStatus.NameResolutionFailure, null)));
            Assert.Equal("ConnectFailure", DnsUpdater.GetErrorTextFromWebException(
                new WebException("x", null, WebExceptionStatus.ConnectFailure, null)));
        }
    }
}
