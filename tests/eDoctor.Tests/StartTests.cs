using System.Configuration;
using eDoctor.Common;
using eDoctor.License;
using eDoctor.Model;
using eDoctor.Repositories;
using Postman.Services;
using Utilities;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The start of the program: the settings cache and the licence activation against the licence
    /// stand-in. MainViewModel, App and the licence window hold WPF types, which Mono cannot load,
    /// so they are followed here through the parts that they call.
    /// </summary>
    public class StartTests
    {
        private static SettingsManager Settings(params Setting[] rows)
        {
            IDataContext context = InMemoryDataContext.Create();
            foreach (Setting row in rows)
                context.Settings.AddObject(row);
            SettingsManager settings = new SettingsManager();
            settings.Initialize(context);
            return settings;
        }

        private static Setting Row(SettingsCode code, string value)
        {
            return new Setting { ID = (long)code, Code = (long)code, Title = code.ToString(), Value = value };
        }

        [Fact]
        public void SettingsCacheAnswersByCodeAndByKind()
        {
            SettingsManager settings = Settings(Row(SettingsCode.Username, "doctor1"), Row(SettingsCode.EasymedLoginPIN, "4321"), Row(SettingsCode.AttachmentsFolder, ""));

            Assert.Equal("doctor1", settings.getSetting(SettingsCode.USERNAME));
            Assert.Equal("doctor1", settings.getSetting(SETTINGS_KIND.USERNAME));
            Assert.Equal("4321", settings.getSetting(SETTINGS_KIND.ALVAREL_LOGIN_PIN));
            // A row that is not stored is null; a kind without a stored setting behind it is "".
            Assert.Null(settings.getSetting(SETTINGS_KIND.PASSWORD));
            Assert.Equal("", settings.getSetting(SETTINGS_KIND.FLAG_FOR_MEDCOMMENTS_HAS_BEEN_RESET));
            // An empty attachments folder stands for the folder beside the program.
            Assert.EndsWith(@"\Attachments", settings.getSetting(SETTINGS_KIND.ATTACHMENTS_FOLDER));
        }

        private static LicenseService.Server LicenceService()
        {
            LicenseService.Server server = new LicenseService.Server(ConfigurationManager.AppSettings[Service_License.ServiceUrlSetting]);
            server.Start();
            return server;
        }

        [Fact]
        public void LicenceServiceRefusesTheActivationSoNoLicenceDataIsTaken()
        {
            using (LicenceService())
            {
                // As LicenseActivationWindow calls it; only a granted activation, with its data, reaches SetLicenseData.
                EMLicenseManager manager = new EMLicenseManager("0A1B-2C3D", new Service_License(AppConfigManager.License_Settings.AuthorizationToken));

                EMLicenseManager.EMLicenseActivationResponse response = manager.ActivateKey("KEY-0001", "");

                Assert.Equal(EMLicenseManager.EMLicenseActivationResponse.ResponseType.Failed, response.Status);
                Assert.Equal(LicenseService.Server.RefusalMessage, response.error);
                Assert.Null(response.data);
            }
        }
    }
}
