// Stand-in for the A312 RFID reader device: a console program that listens on a loopback TCP port
// and answers the driver's wire protocol with the tags of a plain tag-population file.
using System;
using System.Threading;

namespace A312Reader
{
    internal static class Program
    {
        /// <summary>
        /// A312Reader port [tag-file]. Port 0 picks a free port. Lines on standard input raise
        /// input-status notifications: "in 1" or "in 0" for the digital input, "ext 10100" for the
        /// five box inputs.
        /// </summary>
        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: A312Reader port [tag-file]");
                return 1;
            }

            ReaderServer server = new ReaderServer(args.Length > 1 ? args[1] : null);
            server.Start(port);
            Console.WriteLine("A312 reader stand-in on 127.0.0.1:{0}, {1} tags", server.Port, server.TagCount);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "in")
                    server.ChangeInput(words[1] == "1");
                else if (words.Length == 2 && words[0] == "ext" && words[1].Length == 5)
                    server.ChangeExtInput(Array.ConvertAll(words[1].ToCharArray(), c => c == '1'));
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
