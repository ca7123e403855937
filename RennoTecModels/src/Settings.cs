using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Livet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RennoTec.Models.API;

namespace RennoTec.Models
{
    /// <summary>
    /// The account of this installation: its login, this device's registration and the devices of the account.
    /// </summary>
    public class Settings
    {
        private static readonly HttpClient client = new HttpClient();
        private static Settings current;

        public static Settings Current => current ?? (current = Load());

        /// <summary>
        /// Made once per installation and kept by Save.
        /// </summary>
        public string DeviceId { get; set; } = Guid.NewGuid().ToString();
        public string LoginId { get; set; }
        public string UserPassword { get; set; }
        public bool Authorized { get; set; }

        /// <summary>
        /// The service accepted the login id and password, whether or not this device could be registered.
        /// </summary>
        [JsonIgnore]
        public bool AccessGranted { get; private set; }

        /// <summary>
        /// The service's last answer.
        /// </summary>
        [JsonIgnore]
        public string Message { get; private set; }

        [JsonIgnore]
        public ObservableSynchronizedCollection<Device> Devices { get; } = new ObservableSynchronizedCollection<Device>();

        private static string FilePath => Path.Combine(RennoTecEntities.DataFolder, "settings.json");

        private static Settings Load()
        {
            var settings = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(FilePath)) : new Settings();
            settings.Save();
            return settings;
        }

        /// <summary>
        /// Keeps the device id, the login and the authorization for the next start.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
        }

        public async Task<bool> Login(string id, string password)
        {
            LoginId = id;
            UserPassword = password;
            await RegistryDevice();
            return Authorized;
        }

        /// <summary>
        /// Signs in with the saved login and registers this device. Throws ArgumentException without a saved
        /// login, AuthenticationException for a wrong password, LoginFailedException for an unknown login id,
        /// RegistryDeviceException when the account's device limit is reached and OfflineException when the
        /// service can't be reached.
        /// </summary>
        public async Task RegistryDevice()
        {
            if (string.IsNullOrEmpty(LoginId) || string.IsNullOrEmpty(UserPassword))
                throw new ArgumentException("ログインIDとパスワードを入力してください。");

            var (status, answer) = await SendAsync("devices/register", new Dictionary<string, string> { { "name", Environment.MachineName } });
            AccessGranted = status == HttpStatusCode.OK || status == HttpStatusCode.Forbidden;
            Authorized = status == HttpStatusCode.OK;
            Devices.Clear();
            foreach (var device in answer["devices"]?.ToObject<Device[]>() ?? new Device[0])
                Devices.Add(device);

            switch (status)
            {
                case HttpStatusCode.OK:
                    return;
                case HttpStatusCode.Unauthorized:
                    throw new AuthenticationException(Message);
                case HttpStatusCode.NotFound:
                    throw new LoginFailedException(Message);
                case HttpStatusCode.Forbidden:
                    throw new RegistryDeviceException(Message);
                default:
                    throw new LoginException(Message);
            }
        }

        public async Task<bool> RevokeDeviceAsync(Device device)
        {
            var (status, _) = await SendAsync("devices/revoke", new Dictionary<string, string> { { "revoke_id", device.Id } });
            return status == HttpStatusCode.OK;
        }

        public async Task<Profile> LoadProfileAsync()
        {
            var (status, answer) = await SendAsync("profile", new Dictionary<string, string>());
            if (status != HttpStatusCode.OK)
                throw new LoginException(Message);
            return answer.ToObject<Profile>();
        }

        /// <summary>
        /// Posts the login and this device's id with the given fields, and keeps the answer's message.
        /// </summary>
        private async Task<(HttpStatusCode, JObject)> SendAsync(string path, Dictionary<string, string> form)
        {
            form["login_id"] = LoginId;
            form["password"] = UserPassword;
            form["device_id"] = DeviceId;
            HttpResponseMessage response;
            try
            {
                response = await client.PostAsync(new Uri(NortaVioAuth.ServiceRoot, path), new FormUrlEncodedContent(form));
            }
            catch (HttpRequestException e)
            {
                throw new OfflineException("サービスに接続できません。", e);
            }
            var answer = JObject.Parse(await response.Content.ReadAsStringAsync());
            Message = (string)answer["message"];
            return (response.StatusCode, answer);
        }
    }

    /// <summary>
    /// The account's profile as the service answers it.
    /// </summary>
    public class Profile
    {
        public UserProfile user_profiles { get; set; }
        public string notice_email { get; set; }

        public class UserProfile
        {
            public string last_name { get; set; }
            public string first_name { get; set; }
        }
    }
}
