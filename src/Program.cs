/*
 * Starts the feed-filtering downloader from the command line, taking the feed URL from the first
 * argument and every other setting from appSettings. Settings are read in a fixed order while a
 * key variable tracks progress, so a failed read can name the offending key before the program
 * waits for Enter and exits. Optional torrent-program settings follow, the refresh time is raised
 * to at least 2, and all values go to torrentDownloader, whose runDownloader call does the rest.
 */
using System;
using System.Configuration;
using MovieSieveLibrary;

namespace MovieSieve
{
    class Program
    {
        static void Main(string[] args)
        {
                try
                {
                    // With no arguments this index throws IndexOutOfRangeException, which the
                    // outer catch turns into a usage message.
                    string feedURL = args[0];


                    string savePath;
                    double minRating;
                    int minVotes;
                    int refreshTime;
                    string randomShit;
                    string randomShitWant;

                    // Names the setting currently being read. It advances only after the previous
                    // one is read, so the catch below can report the first key that
                    // failed.
                    string key = "save-path";

                    try
                    {
                        savePath = ConfigurationManager.AppSettings["save-path"];
                        Console.WriteLine("Running MovieSieve with the following settings:");
                        Console.WriteLine("feedURL: " + feedURL);

                        // A missing save-path key yields null, so this Equals call throws and the
                        // catch reports the key as absent; an empty value is accepted and just not
                        // printed.
                        if (!savePath.Equals(string.Empty))
                        {
                            Console.WriteLine("save-path: " + savePath);
                        }
                        key = "min-rating";

                        minRating = Convert.ToDouble(ConfigurationManager.AppSettings["min-rating"]);
                        if (!minRating.Equals(string.Empty))
                        {
                            Console.WriteLine("min-rating: " + minRating);
                            key = "min-votes";
                        }

                        minVotes = Convert.ToInt32(ConfigurationManager.AppSettings["min-votes"]);
                        if (!minVotes.Equals(string.Empty))
                        {
                            Console.WriteLine("min-votes: " + minVotes);
                            key = "refresh-time";
                        }

                        refreshTime = Convert.ToInt32(ConfigurationManager.AppSettings["refresh-time"]);
                        if (!refreshTime.Equals(string.Empty))
                        {
                            Console.WriteLine("refresh-time: " + refreshTime);
                            key = "random-shit";
                        }

                        randomShit = ConfigurationManager.AppSettings["random-shit"];
                        if (!randomShit.Equals(string.Empty))
                        {
                            Console.WriteLine("random-shit: " + randomShit);
                        }
                        key = "random-shit-want";

                        randomShitWant = ConfigurationManager.AppSettings["random-shit-want"];
                        if (!randomShitWant.Equals(string.Empty))
                        {
                            Console.WriteLine("random-shit-want: " + randomShitWant);
                        }

                    }
                    catch
                    {
                        // key still names the setting whose read or print threw, because it only
                        // advances after each earlier step succeeds.
                        Console.WriteLine("<" + DateTime.Now.ToString() + "> <ERROR> Something is wrong in the .config file!!");

                        if (key.Equals("save-path"))
                            Console.WriteLine("Is it there??");
                        else
                            Console.WriteLine("Check the " + key + " key!!");

                        // Waits for Enter so the message stays visible before the program exits.
                        Console.ReadLine();
                        return;
                    }

                    #region External Torrent Program support

                    string args_t = string.Empty;
                    string path_t = string.Empty;


                    try
                    {
                        // Any exception in this block is swallowed, leaving args_t and path_t with
                        // whatever was assigned before it threw.
                        args_t = ConfigurationManager.AppSettings["args"];
                        // Non-empty arguments must contain the {torrent} placeholder; this exit
                        // does not wait for input.
                        if (!args_t.Equals(string.Empty) && !args_t.Contains("{torrent}"))
                        {
                            Console.WriteLine("<" + DateTime.Now.ToString() + "> <ERROR> The torrent program arguments don't contain the {torrent} variable!");
                            return;
                        }
                        path_t = ConfigurationManager.AppSettings["torrentProgramPath"];
                    }
                    catch
                    {
                    }
                    #endregion

                    // A setting of 0 or a negative value becomes 2; larger values pass through
                    // unchanged.
                    if (refreshTime < 2)
                        refreshTime = 2;

                    torrentDownloader downloader = new torrentDownloader(feedURL, savePath, minRating, minVotes, refreshTime, args_t, path_t, randomShit, randomShitWant);
                    downloader.runDownloader();
                }
                catch (IndexOutOfRangeException)
                {
                    // An IndexOutOfRangeException escaping runDownloader also lands here and
                    // prints this same usage text.
                    Console.WriteLine("Usage: MovieSieve %feedURL%");
                    Console.ReadLine();
                }
        }
    }
}
