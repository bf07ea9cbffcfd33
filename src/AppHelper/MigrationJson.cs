/*
 * Writes migration.json to the app local folder only when it is missing. It holds this
 * installation's device and random IDs as {"install_id":{"device_id":...,"random_id":...}}, using
 * the property names as declared.
 */
using System.IO;
using Newtonsoft.Json;

namespace Brirelor.AppHelper
{
    public class MigrationJson
    {
        private class to_save
        {
            public to_save()
            {
                install_id = new install_id();
            }
            public install_id install_id { get; set; }
        }

        private class install_id
        {
            public string device_id { get; set; }
            public string random_id { get; set; }
        }

        private const string FILE_NAME = "migration.json";

        public static void CreateIfMissing()
        {
            var fileName = Path.Combine(Shared.Helpers.EnvHelper.BrirelorAppLocalFolder, FILE_NAME);
            if (File.Exists(fileName))
            {
                return;
            }

            // The nested initializer sets properties on the install_id object the constructor
            // created, rather than replacing it; this is why the constructor must create it.
            var save_json = new to_save
            {
                install_id =
                {
                    device_id = Shared.Helpers.InstallationID.HWID,
                    random_id = Shared.Helpers.InstallationID.KIID
                }
            };
            var strOutput = JsonConvert.SerializeObject(save_json);

            // File.WriteAllText throws if the app local folder doesn't exist.
            File.WriteAllText(fileName, strOutput);
        }
    }
}
