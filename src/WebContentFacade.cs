/*
 * Checks a web folder for a newer build of the application. CheckForUpdates passes the product
 * name and the running assembly version to TryLoadWebFile. That method reads a listing file, picks
 * the highest listed version and, if it beats the running one, fetches a description page whose
 * name GetCultureInfoFileName helps build. Both downloads share one HttpClient created in the
 * static constructor. The result is a WebFile whose NewVersionAvailable is true for a newer build,
 * false when none is listed, or null when any step throws.
 */
namespace TordeZo.BuildingAcoustics
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    public static class WebContentFacade
    {
        private static readonly HttpClient Client;

        private static async Task<WebFile> TryLoadWebFile(string productName, string version)
        {
            var str = Properties.Settings.Default.UpdateBaseAddress;
            var url = str + "dataFile.txt";
            try
            {
                using (var response = await Client.GetAsync(url))
                {
                    using (var content = response.Content)
                    {
                        var result = await content.ReadAsStringAsync().ConfigureAwait(false);
                        // Each line of dataFile.txt is one entry, and the later Contains checks
                        // for descriptionName compare against whole lines.
                        var contentArray = result.Split('\n');
                        var appVersionWebFiles =
                            contentArray.Where(
                                    x => x.StartsWith(productName + "_v") && x.EndsWith(".exe"))
                                .ToList();
                        // The version is the text between the "_v" prefix and the 4-character
                        // ".exe" suffix. For SoundInsulationReporter_v1.2.3.exe the substring
                        // starts at 23+2=25 and has length 34-23-2-4=5, which gives "1.2.3". Text
                        // that Version cannot parse throws and ends in the catch block.
                        var webFile = appVersionWebFiles
                            .Select(
                                x =>
                                    new WebFile(
                                        new Version(
                                            x.Substring(
                                                productName.Length + "_v".Length,
                                                x.Length - productName.Length - "_v".Length - 4)), x))
                            .OrderByDescending(x => x.Version)
                            .FirstOrDefault();
                        if (webFile != null && webFile.Version > new Version(version))
                        {
                            webFile.Url = str + webFile.Name;
                            // Tries productName_de.html or productName_en.html, or
                            // productName.html for other languages, and then
                            // productName_enUS.html. If neither file is listed, Description stays
                            // null.
                            var descriptionName = productName + GetCultureInfoFileName() + ".html";
                            if (!contentArray.Contains(descriptionName))
                            {
                                descriptionName = productName + "_enUS.html";
                            }
                            if (contentArray.Contains(descriptionName))
                            {
                                using (
                                    var descriptionResponse =
                                        await Client.GetAsync(str + descriptionName))
                                {
                                    using (var descriptionContent = descriptionResponse.Content)
                                    {
                                        var description =
                                            await descriptionContent.ReadAsStringAsync()
                                                .ConfigureAwait(false);
                                        webFile.Description = description;
                                    }
                                }
                            }
                            return webFile;
                        }
                    }
                }

                // Reached when no line matches, or when the highest listed version is not greater
                // than the running one.
                return new WebFile(false);
            }
            catch (Exception)
            {
                return new WebFile(null);
            }
        }

        private static string GetCultureInfoFileName()
        {
            // An empty Culture setting lets the installed UI culture decide; otherwise the thread
            // culture is used. Only German and English get a suffix, so de-AT gives "_de".
            var cultureInfo =
                string.IsNullOrEmpty(Properties.Settings.Default.Culture)
                    ? CultureInfo.InstalledUICulture
                    : Thread.CurrentThread.CurrentCulture;
            var name = cultureInfo.TwoLetterISOLanguageName;
            if (name == "de" || name == "en")
            {
                return "_" + cultureInfo.TwoLetterISOLanguageName;
            }

            return string.Empty;
        }

        public static async Task<WebFile> CheckForUpdates()
        {
            var assembly = Assembly.GetExecutingAssembly().GetName();
            return await TryLoadWebFile("SoundInsulationReporter", assembly.Version.ToString());
        }

        static WebContentFacade()
        {
            Client = new HttpClient(new HttpClientHandler() { UseDefaultCredentials = true });
        }
    }
}
