using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using eDoctor.Common;
using eDoctor.License;
using eDoctor.Model;
using eDoctor.Repositories;
using Postman.Services;
using Unity;
using Unity.Configuration;
using Unity.Lifetime;
using Utilities;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The start of the program: the settings cache, the licence and the unity configuration of
    /// the program's App.config. MainViewModel and the view models hold WPF types, which Mono
    /// cannot load, so what they do at the start (InitializeLicense, the Locator's view models)
    /// is followed here through the parts that they call.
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

        /// <summary>
        /// The licence as InitializeLicense loads it: the stored key, the stored expiration date
        /// (or, when it cannot be read, 14 minutes from now) and the customer.
        /// </summary>
        private static EMLicense Licence(SettingsManager settings, DateTime now)
        {
            EMLicense license = new EMLicense();
            license.SetLicenseKey(settings.getSetting(SettingsCode.LICENSE_KEY));
            DateTime expiration;
            if (!DateTime.TryParse(settings.getSetting(SettingsCode.LICENSE_TIMESTAMP), out expiration))
                expiration = now.AddMinutes(14);
            license.SetExpirationDate(expiration);
            license.UpdateIsActiveAndDaysLeft(now);
            license.SetCustomerID(settings.getSetting(SettingsCode.CUSTOMER_ID));
            return license;
        }

        [Fact]
        public void StoredLicenceIsActiveUntilItsExpirationDate()
        {
            DateTime now = new DateTime(2026, 3, 1, 10, 0, 0);
            SettingsManager settings = Settings(Row(SettingsCode.LicenseKey, "KEY-0001"), Row(SettingsCode.LicenseExpirationDate, now.AddDays(30).ToString("s")), Row(SettingsCode.CustomerID, "C-17"));

            EMLicense license = Licence(settings, now);
            Assert.True(license.IsActive);
            Assert.Equal(30, license.DaysLeft);
            Assert.Equal("C-17", license.CustomerID);

            // The daily re-check measures the same date against the time then.
            license.UpdateIsActiveAndDaysLeft(now.AddDays(30));
            Assert.False(license.IsActive);
            Assert.Equal(0, license.DaysLeft);
        }

        [Fact]
        public void ExpiredOrUnreadableLicenceGivesNoDays()
        {
            DateTime now = new DateTime(2026, 3, 1, 10, 0, 0);
            EMLicense expired = Licence(Settings(Row(SettingsCode.LicenseKey, "KEY-0001"), Row(SettingsCode.LicenseExpirationDate, now.AddDays(-1).ToString("s"))), now);
            Assert.False(expired.IsActive);
            Assert.Equal(0, expired.DaysLeft);

            // An unreadable date leaves minutes, not days, and the next day's re-check ends them.
            EMLicense unreadable = Licence(Settings(Row(SettingsCode.LicenseKey, "KEY-0001"), Row(SettingsCode.LicenseExpirationDate, "31/02/2026 xx")), now);
            Assert.True(unreadable.IsActive);
            Assert.Equal(0, unreadable.DaysLeft);
            unreadable.UpdateIsActiveAndDaysLeft(now.AddDays(1));
            Assert.False(unreadable.IsActive);

            // Without a key no date makes the licence active.
            EMLicense noKey = Licence(Settings(Row(SettingsCode.LicenseExpirationDate, now.AddDays(300).ToString("s"))), now);
            Assert.False(noKey.IsActive);
        }

        [Fact]
        public void LicenceServiceRefusesTheActivation()
        {
            using (LicenseService.Server server = new LicenseService.Server(ConfigurationManager.AppSettings[Service_License.ServiceUrlSetting]))
            {
                server.Start();
                EMLicenseManager manager = new EMLicenseManager("0A1B-2C3D", new Service_License(AppConfigManager.License_Settings.AuthorizationToken));

                EMLicenseManager.EMLicenseActivationResponse response = manager.ActivateKey("KEY-0001", "");

                Assert.Equal(EMLicenseManager.EMLicenseActivationResponse.ResponseType.Failed, response.Status);
                Assert.Equal(LicenseService.Server.RefusalMessage, response.error);
                EMLicense license = new EMLicense();
                Assert.Throws<ArgumentException>(() => license.SetLicenseData(response));
                Assert.False(license.IsActive);
            }
        }

        [Fact]
        public void UnsafeKeyCharactersAreFound()
        {
            Assert.False(LicenseUtil.IsUnsafeInput("ABCD-1234-EFGH"));
            Assert.True(LicenseUtil.IsUnsafeInput("ABCD<1234"));
            Assert.Contains("<", LicenseUtil.GetExceptionCharacters());
        }

        /// <summary>
        /// The unity section of the program's App.config, with the registrations whose types load
        /// here (the view models hold WPF types).
        /// </summary>
        private static UnityContainer ProgramContainer()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "002_eDoctor", "App.config")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            XmlDocument config = new XmlDocument();
            config.Load(Path.Combine(folder, "002_eDoctor", "App.config"));
            XmlNamespaceManager ns = new XmlNamespaceManager(config.NameTable);
            ns.AddNamespace("u", "http://schemas.microsoft.com/practices/2010/unity");
            XmlNode unity = config.SelectSingleNode("/configuration/u:unity", ns);
            foreach (XmlElement register in unity.SelectNodes("u:container/u:register", ns).Cast<XmlElement>().ToList())
            {
                if (register.GetAttribute("type") != "IDataContext" && register.GetAttribute("type") != "EDoctorContext")
                    register.ParentNode.RemoveChild(register);
            }
            UnityContainer container = new UnityContainer();
            ((UnityConfigurationSection)new UnityConfigurationSection().Create(null, null, unity)).Configure(container);
            return container;
        }

        [Fact]
        public void ViewModelsGetANewEDoctorContextAsTheirDataContext()
        {
            UnityContainer container = ProgramContainer();

            var registration = container.Registrations.Single(r => r.RegisteredType == typeof(IDataContext));
            Assert.Equal(typeof(EDoctorContext), registration.MappedToType);
            Assert.IsType<TransientLifetimeManager>(registration.LifetimeManager);
        }
    }
}
