/*
 * Polls an RSS feed forever and, for each item, derives a movie title from its name, looks up its
 * IMDb rating through a configured URL, and saves the torrent only when the rating and vote count
 * reach the thresholds. runDownloader drives the loop and hands each item's title and link to
 * sieve. Both methods catch and log exceptions, so neither a bad feed read nor a bad item ends the
 * polling. A saved .torrent file named after the title marks the movie as handled on later polls.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace MovieSieveLibrary
{
    public class torrentDownloader
    {
        string feedURL, savePath, args, programPath, randomShit, randomShitWant;
        double minRating;
        int minVotes, refreshTime;
        /// <summary>
        /// A format string where {0} receives the escaped title and {1} the year, which is empty
        /// when no year was found.
        /// </summary>
        string imdbURL = ConfigurationManager.AppSettings["imdb-url"];
        HttpClient http = new HttpClient();

        public torrentDownloader(string feedURL, string savePath, double minRating, int minVotes, int refreshTime, string args, string programPath, string randomShit, string randomShitWant)
        {
            this.feedURL = feedURL;
            this.savePath = savePath;
            this.minRating = minRating;
            this.minVotes = minVotes;
            this.refreshTime = refreshTime;
            this.args = args;
            this.programPath = programPath;
            this.randomShit = randomShit;
            this.randomShitWant = randomShitWant;
        }

        static void log(string message)
        {
            Console.WriteLine("<" + DateTime.Now.ToString() + "> " + message);
        }

        // Never returns: sieves the feed, then sleeps refresh-time minutes.
        public void runDownloader()
        {
            while (true)
            {
                try
                {
                    foreach (XElement item in XDocument.Load(feedURL).Root.Element("channel").Elements("item"))
                        sieve((string)item.Element("title"), (string)item.Element("link"));
                }
                catch (Exception e)
                {
                    log("<ERROR> Can't read the feed: " + e.Message);
                }
                // refreshTime is in minutes, so 15 becomes 900000 milliseconds.
                Thread.Sleep(refreshTime * 60000);
            }
        }

        void sieve(string name, string link)
        {
            try
            {
                // The title stands before the year or the first random shit, whichever comes first.
                name = Regex.Replace(name, @"[._()\[\]{}]", " ");
                Match year = Regex.Match(name, @"\s((19|20)\d\d)\b");
                Match shit = Regex.Match(name, randomShit, RegexOptions.IgnoreCase);
                int end = name.Length;
                if (year.Success)
                    end = year.Index;
                if (shit.Success && shit.Index < end)
                    end = shit.Index;
                string title = name.Substring(0, end).Trim();
                string file = Path.Combine(savePath, title + ".torrent");

                // Checked before the IMDb request, so titles already saved cost no lookup.
                if (File.Exists(file))
                    return;
                // Names with no randomShit match pass; names with one must also match
                // randomShitWant.
                if (shit.Success && !Regex.IsMatch(name, randomShitWant, RegexOptions.IgnoreCase))
                {
                    log("Skipped " + name + ": not a release we want");
                    return;
                }

                XElement movie = XDocument.Load(string.Format(imdbURL, Uri.EscapeDataString(title), year.Groups[1].Value)).Root.Element("movie");
                // Checked before parsing, since double.Parse would throw on "N/A".
                if (movie == null || (string)movie.Attribute("imdbRating") == "N/A")
                {
                    log("Skipped " + title + ": not rated on IMDb");
                    return;
                }
                double rating = double.Parse((string)movie.Attribute("imdbRating"), CultureInfo.InvariantCulture);
                // AllowThousands lets a vote count like "12,345" parse as 12345.
                int votes = int.Parse((string)movie.Attribute("imdbVotes"), NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
                string seen = title + " (" + rating + ", " + votes + " votes)";

                if (rating < minRating || votes < minVotes)
                {
                    log("Skipped " + seen);
                    return;
                }
                Directory.CreateDirectory(savePath);
                // .Result blocks the polling thread until the download finishes.
                File.WriteAllBytes(file, http.GetByteArrayAsync(link).Result);
                log("Saved " + seen);

                // Empty args means no program is launched; otherwise {torrent} becomes the quoted
                // full path of the saved file.
                if (!string.IsNullOrEmpty(args))
                    Process.Start(programPath, args.Replace("{torrent}", "\"" + Path.GetFullPath(file) + "\""));
            }
            catch (Exception e)
            {
                // Logs the name after separator replacement, since name was reassigned above.
                log("<ERROR> " + name + ": " + e.Message);
            }
        }
    }
}
