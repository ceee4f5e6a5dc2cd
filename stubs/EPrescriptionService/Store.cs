// Stand-in for the national e-prescription service and the tax authority's invoice service
// (myDATA): the documents the stand-in holds. The seed (data/store.xml) registers the doctors
// with their credentials, info and prescribing units, the myDATA users, and the documents the
// service would serve (code lists, patients...), each under the path it is read at. What the
// program sends and changes is kept in memory and written under <data folder>/saved, so it
// survives a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace EPrescriptionService
{
    public class Doctor
    {
        public string Username;
        public string Password;
        public XElement Info;
        public XElement Units;
        public string SelectedUnitId;

        public string Amka
        {
            get { return (string)Info.Element("amka"); }
        }
    }

    public class MyDataUser
    {
        public string UserId;
        public string SubscriptionKey;
        public string VatNumber;
    }

    public class Store
    {
        private readonly string savedFolder;
        private readonly Dictionary<string, string> documents = new Dictionary<string, string>();
        public readonly List<Doctor> Doctors = new List<Doctor>();
        public readonly List<MyDataUser> MyDataUsers = new List<MyDataUser>();
        public readonly object Lock = new object();

        public Store(string dataFolder)
        {
            XElement seed = XElement.Load(Path.Combine(dataFolder, "store.xml"));
            foreach (XElement doctor in seed.Elements("Doctor"))
            {
                Doctors.Add(new Doctor
                {
                    Username = (string)doctor.Attribute("username"),
                    Password = (string)doctor.Attribute("password"),
                    Info = doctor.Element("GetDoctorInfo"),
                    Units = doctor.Element("SearchDoctorsPrescribingUnits")
                });
            }
            foreach (XElement user in seed.Elements("MyDataUser"))
            {
                MyDataUsers.Add(new MyDataUser { UserId = (string)user.Attribute("userId"), SubscriptionKey = (string)user.Attribute("subscriptionKey"), VatNumber = (string)user.Attribute("vatNumber") });
            }
            foreach (XElement document in seed.Elements("Document"))
            {
                XElement root = document.Elements().FirstOrDefault();
                documents[(string)document.Attribute("path")] = root != null ? root.ToString() : document.Value.Trim();
            }
            savedFolder = Path.Combine(dataFolder, "saved");
            Directory.CreateDirectory(savedFolder);
            foreach (string file in Directory.GetFiles(savedFolder))
            {
                documents[Path.GetFileName(file).Replace("__", "/")] = File.ReadAllText(file);
            }
        }

        public string Get(string path)
        {
            string text;
            return documents.TryGetValue(path, out text) ? text : null;
        }

        public XElement GetXml(string path)
        {
            string text = Get(path);
            return text == null ? null : XElement.Parse(text);
        }

        public void Put(string path, string text)
        {
            documents[path] = text;
            File.WriteAllText(Path.Combine(savedFolder, path.Replace("/", "__")), text);
        }

        /// <summary>
        /// The documents under a folder of paths (e.g. "prescriptions/"), without those of the
        /// folders below it.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Under(string folder)
        {
            return documents.Where(d => d.Key.StartsWith(folder) && !d.Key.Substring(folder.Length).Contains("/")).ToList();
        }
    }
}
