using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Threading.Tasks;
using AccountStandIn;
using RennoTec.Models;
using RennoTec.Models.API;
using Xunit;

namespace RennoTec.Tests
{
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// Picked once per run with the same free-port probe the analytics listener uses, so each
        /// test's service binds the address the initializer published.
        /// </summary>
        static readonly int Port = CollectListener.FreePort();

        /// <summary>
        /// A module initializer runs when the test assembly loads, before any other code in it, so
        /// the client reads this address from its first call.
        /// </summary>
        [ModuleInitializer]
        internal static void PointAtStandIn() => Environment.SetEnvironmentVariable("RENNOTEC_SERVICE", $"http://127.0.0.1:{Port}/");

        readonly AccountService service = new AccountService(Port, Path.Combine(AppContext.BaseDirectory, "accounts.json"));

        public void Dispose() => service.Dispose();

        /// <summary>
        /// The saved id and password are what RegistryDevice and LoadProfileAsync work from;
        /// without them RegistryDevice throws ArgumentException.
        /// </summary>
        static Settings Saved(string id, string password) => new Settings { LoginId = id, UserPassword = password };

        [Fact]
        public async Task Login_AcceptedAndRefused()
        {
            var settings = new Settings();
            Assert.True(await settings.Login("reader", "secret"));
            // After a successful login the device list holds exactly one device, the one this
            // Settings identifies as.
            Assert.Equal(settings.DeviceId, Assert.Single(settings.Devices).Id);

            var wrong = new Settings();
            // A wrong password and an unknown user fail with different exception types, and the
            // wrong password also leaves both flags false and sets Message.
            await Assert.ThrowsAsync<AuthenticationException>(() => wrong.Login("reader", "wrong"));
            Assert.False(wrong.Authorized || wrong.AccessGranted);
            Assert.Equal("パスワードが違います。", wrong.Message);
            await Assert.ThrowsAsync<LoginFailedException>(() => new Settings().Login("nobody", "secret"));
        }

        [Fact]
        public async Task RegistryDevice_NeedsSavedLogin_AndReportsOffline()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => new Settings().RegistryDevice());
            var settings = Saved("reader", "secret");
            await settings.RegistryDevice();
            Assert.True(settings.Authorized);

            service.Dispose();
            await Assert.ThrowsAsync<OfflineException>(() => settings.RegistryDevice());
        }

        [Fact]
        public async Task RegistryDevice_LimitReached_ThenRevokeFreesTheSlot()
        {
            // The account "single" takes one device, so this first registration fills its only
            // slot.
            await Saved("single", "secret").RegistryDevice();
            var second = Saved("single", "secret");
            await Assert.ThrowsAsync<RegistryDeviceException>(() => second.RegistryDevice());
            // The login is accepted, but the device is not registered while the slot is taken.
            Assert.True(second.AccessGranted);
            Assert.False(second.Authorized);

            // Revoking a listed device returns true, revoking an unknown id returns false, and the
            // freed slot lets the retry succeed.
            Assert.True(await second.RevokeDeviceAsync(Assert.Single(second.Devices)));
            Assert.False(await second.RevokeDeviceAsync(new Device { Id = "unknown" }));
            await second.RegistryDevice();
            Assert.True(second.Authorized);
        }

        [Fact]
        public async Task LoadProfile_GivesNamesAndMail()
        {
            var profile = await Saved("reader", "secret").LoadProfileAsync();
            // A tuple compares all three profile fields in one assertion.
            Assert.Equal(("山田", "花子", "reader@example.com"), (profile.user_profiles.last_name, profile.user_profiles.first_name, profile.notice_email));
        }

        [Fact]
        public async Task SendEntry_ReturnsAnswer_OrFailsOffline()
        {
            var answer = await new EntrySender().SendEntryAsync(new Entry("bunko", "b-001", "山田 花子", "reader@example.com"));
            Assert.Contains("b-001", answer);
            Assert.Equal("bunko/b-001 山田 花子 <reader@example.com>", Assert.Single(service.Entries));

            service.Dispose();
            // Unlike RegistryDevice, EntrySender lets the HttpRequestException through when no
            // server answers.
            await Assert.ThrowsAsync<HttpRequestException>(() => new EntrySender().SendEntryAsync(new Entry("bunko", "b-001", "a", "b")));
        }
    }
}
