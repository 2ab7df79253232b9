// The phone's command line: commands one a line on standard input, what each prints on standard output.
// The app's data folder is the first argument (default: phone-data in the current folder).
using System;

namespace PhoneStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            var phone = new Handset(args.Length > 0 ? args[0] : System.IO.Path.GetFullPath("phone-data"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                var output = phone.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
        }
    }
}
