/*
 * Saves and loads a list of URLs with their checked state as a text file in the documents folder,
 * one AES-encrypted URL and its Checked flag per line, retrying while the file is busy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using Setup;
using Util;
using Util.Browser;
using Util.CryptoTools;

namespace Alvolia
{
    public static class UrlManager
    {
        private const string FileName = "list.xml";

        public static void Save(List<URL> urls)
        {
            var path = Path.Combine(Helper.DocumentsFolder, FileName);

            // Each IOException waits 200 ms and retries; the 11th failure is logged and the save
            // is abandoned, so IO errors never leave this method.
            var retriesLeft = 10;
            while (true)
            {
                try
                {
                    // An empty list writes an empty file rather than deleting it, and Load then
                    // returns an empty list.
                    if (urls.Count == 0)
                    {
                        File.WriteAllText(path, "");
                        break;
                    }

                    var sb = new StringBuilder();

                    foreach (var url in urls)
                    {
                        sb.AppendFormat("{0};{1}", Crypto.EncryptStringAes(url.Url), url.Checked);
                        sb.AppendLine();
                    }
                    File.WriteAllText(path, sb.ToString());
                }
                catch (IOException ex)
                {
                    Thread.Sleep(200);

                    if (--retriesLeft < 0)
                    {
                        Logger.Write($"{nameof(UrlManager)}.{nameof(Save)}(): ", ex.ToString());
                        break;
                    }
                    continue;
                }
                break;
            }
        }

        public static List<URL> Load()
        {
            var res = new List<URL>();
            var path = Path.Combine(Helper.DocumentsFolder, FileName);
            if (!File.Exists(path))
                return res;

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
                            var url = new URL();
                            // Unlike the exclusion list, empty fields are kept, so the flag is
                            // always the second part.
                            var arr = line.Split(';');
                            // A line with fewer than two fields, such as a blank line, stops the
                            // reading of the rest of the file.
                            if (arr.Length < 2)
                                break;
                            url.Url = Crypto.DecryptStringAes(arr[0]).ToLower();
                            // Convert.ToBoolean reads the "True" or "False" text that Save wrote;
                            // any other value throws FormatException out of Load, because only
                            // IOException is caught.
                            url.Checked = Convert.ToBoolean(arr[1]);

                            // URLs are lowercased before comparing, so the first of any case
                            // variants wins; this also keeps a retried read from adding entries
                            // twice.
                            var exists = false;
                            foreach (URL ub in res)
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
                }
                catch (IOException ex)
                {
                    Thread.Sleep(200);

                    if (--retriesLeft < 0)
                    {
                        Logger.Write($"{nameof(UrlManager)}.{nameof(Load)}(): ", ex.ToString());
                        break;
                    }
                    continue;
                }
                break;
            }

            return res;
        }
    }
}
