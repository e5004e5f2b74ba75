/*
 * Stores the URL exclusion and white list in the documents folder in one of two forms: Save writes
 * a BinaryFormatter image of the list, and SaveAsync writes one text line per URL. Load reads
 * either form, trying the binary one first and falling back to the text one when that fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using Setup;
using Util;
using Util.Browser;
using Util.CryptoTools;

namespace Alvolia
{
    public static class UrlExclusionsWhiteList
    {
        private const string FileName = "Ewlist.xml";//exclusion white list

        #region UrlExclusionsWhiteList Save and Load

        public static void Save(List<UrlExt> urls)
        {
            using (Stream fs = File.Open(Path.Combine(Helper.DocumentsFolder, FileName), FileMode.Create))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, urls);
            }
        }

        /// <summary>
        /// Each line holds the AES-encrypted URL, the Removed flag, the white list type and the
        /// timestamp, joined by ';'. Blank URLs are skipped, and the file is overwritten.
        /// </summary>
        public static async Task SaveAsync(IEnumerable<UrlExt> urls)
        {
            var filePath = Path.Combine(Helper.DocumentsFolder, FileName);

            var sb = new System.Text.StringBuilder();
            foreach (var url in urls)
            {
                if (String.IsNullOrWhiteSpace(url.Url))
                    continue;
                sb.AppendFormat("{0};{1};{2};{3}", Crypto.EncryptStringAes(url.Url), url.Removed, url.WhiteListType, url.Timestamp);
                sb.AppendLine();
            }

            using (var sw = new StreamWriter(filePath))
            {
                await sw.WriteAsync(sb.ToString());
            }
        }

        public static List<UrlExt> Load()
        {
            var res = new List<UrlExt>();
            var path = Path.Combine(Helper.DocumentsFolder, FileName);
            if (!File.Exists(path))
                return res;
            try
            {
                using (Stream fs = File.Open(path, FileMode.Open))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new AllowedTypesBinder(typeof(List<UrlExt>), typeof(UrlExt), typeof(UrlExt[]));
                    // The binary form is returned as stored, without the lowercasing and duplicate
                    // removal that the text path applies.
                    return (List<UrlExt>)formatter.Deserialize(fs);
                }
            }
            catch (Exception)
            {
                // Any failure of the binary read lands here, including a file written in the text
                // form. An IOException such as a locked file is retried every 200 ms; the counter
                // allows 11 failed attempts, about 2.2 seconds, before logging and returning what
                // was read.
                var retriesLeft = 10;
                while (true)
                {
                    try
                    {
                        using (StreamReader file = File.OpenText(path))
                        {
                            string line;
                            while ((line = file.ReadLine()) != null)
                            {
                                var url = new UrlExt();
                                // Empty fields are dropped, so later fields shift left:
                                // "x;True;;5" yields three parts, and 5 is read as the white list
                                // type.
                                var arr = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                                // A line with fewer than two fields ends the read; later lines are
                                // ignored.
                                if (arr.Length < 2)
                                    break;
                                url.Url = Crypto.DecryptStringAes(arr[0]).ToLower();
                                url.Removed = Convert.ToBoolean(arr[1]);
                                url.WhiteListType = (arr.Length < 3) ? 0 : Convert.ToInt32(arr[2]);
                                // A missing timestamp takes the current time, so an old line gets
                                // a new stamp on each load.
                                url.Timestamp = (arr.Length < 4) ? Helper.DateTimeToUnixTimestampLong(DateTime.Now) : Convert.ToInt64(arr[3]);

                                // The first line for a URL wins; this also stops a retried read
                                // from adding entries twice.
                                var exists = false;
                                foreach (var ub in res)
                                {
                                    if (url.Url == ub.Url)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                    res.Add(url);
                            }
                        }
                        break;
                    }
                    catch (IOException ex)
                    {
                        Thread.Sleep(200);

                        if (--retriesLeft < 0)
                        {
                            Logger.Write($"{nameof(UrlExclusionsWhiteList)}.{nameof(Load)}(): ", ex.ToString());
                            break;
                        }
                    }
                }
                return res;
            }
        }
        #endregion
    }
}
