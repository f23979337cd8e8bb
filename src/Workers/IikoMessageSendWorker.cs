/*
 * Forwards new entries from plugin message logs into this service's log. Each Elapsed call rereads
 * every messages.log found in the folders returned by IikoHelper.SearchIikoPluginsLogsFolders. It
 * parses each line into a Message and logs, in time order, those newer than a timestamp watermark,
 * advancing the watermark as it goes. The watermark starts at construction time, so entries
 * written earlier are never forwarded.
 */
using ConfigManager.Helpers;
using Core.Helpers;
using LogManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Workers;

namespace UpdaterService.Workers
{
    class IikoMessageSendWorker : BaseWorker
    {
        /// <summary>
        /// Timestamp of the newest message forwarded so far. Only strictly later messages pass, so
        /// a new entry with exactly the same time as the last forwarded one is skipped.
        /// </summary>
        private DateTime _lastFilesTimeChanging;

        public IikoMessageSendWorker(ILogger logger)
            : base(nameof(IikoMessageSendWorker), TimeSpan.FromSeconds(1), logger)
        {
            _lastFilesTimeChanging = DateTime.Now;
        }

        public override void Elapsed()
        {
            // Whole files are reread on every call, and the watermark, not a file position, keeps
            // entries from being forwarded twice. Sorting by time before the loop leaves the
            // watermark at the largest forwarded timestamp.
            IikoHelper.SearchIikoPluginsLogsFolders()
                .Where(path => Directory.Exists(path))
                .Select(path => Directory.GetFiles(path, "messages.log").FirstOrDefault())
                .Where(filePath => filePath != null)
                .SelectMany(filePath => GetMessages(filePath))
                .Where(message => message != null)
                .Where(message => message.CreateTime > _lastFilesTimeChanging)
                .OrderBy(message => message.CreateTime)
                .ToList()
                .ForEach(message =>
                {
                    Logger.Info($"[{message.Type}] {message.Sender}: {message.Text}");

                    _lastFilesTimeChanging = message.CreateTime;
                });
        }

        private Message[] GetMessages(string filePath)
        {
            var result = new List<Message>();

            // FileShare.ReadWrite allows opening the file while another process still has it open
            // for writing.
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();

                    if (!string.IsNullOrWhiteSpace(line))
                        result.Add(Message.Parse(line));
                }
            }

            return result.ToArray();
        }

        class Message
        {
            public static Message Parse(string line)
            {
                try
                {
                    // Splitting on the field labels leaves the timestamp prefix, text, sender and
                    // type at indexes 0 to 3. The receive and expire values that follow are
                    // ignored.
                    var separators = new[] { "Message: ", ", Sender: ", ", Type: ", ", ReceiveTime: ", ", ExpireTime: " };
                    var splits = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    // For a prefix holding a time in the form yyyy-MM-dd HH:mm:ss,fff, the pattern
                    // captures it. Replacing the comma with a dot then gives a string
                    // DateTime.Parse accepts.
                    var matches = new Regex(Pattern, RegexOptions.IgnoreCase).Match(splits[0]);

                    return new Message()
                    {
                        CreateTime = DateTime.Parse(matches.Value.Replace(",", ".")),
                        Text = splits[1],
                        Sender = splits[2],
                        Type = splits[3]
                    };
                }
                catch (IndexOutOfRangeException)
                {
                    // Lines with fewer than four fields end here as null. Lines whose prefix has
                    // no matching timestamp make DateTime.Parse throw FormatException and also
                    // return null.
                    return null;
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            const string Pattern = "((\\d*-?)* (\\d*:?)*,\\d*)";

            public DateTime CreateTime { get; set; }
            public string Text { get; set; }
            public string Sender { get; set; }
            public string Type { get; set; }
        }
    }
}
