// Stand-in for the RF gateway device that meltaLixCustom01 sets up over a serial line.
// Run under Mono on one end of a socat pty pair (see start.sh); it reads the tool's commands
// (sent with no terminator, each starting with '#') and answers each with lines "kind,value..."
// ending in '\n', the kind being three digits:
//   "#D5001"          -> "500,<password>"
//   "#DI<password>"   -> "100,<version>,<IMEI>"   (wrong password: "900,NG")
//   "#DE"             -> one "2nn,<value>" line per setting, then "600,OK"
//   "#DU"             -> "300,<seconds since start>"
//   anything else     -> "900,NG"
using System;
using System.IO;
using System.Text;

class Gateway
{
    static string password = "000000", version = "1.00", imei = "356938035643809";
    // Settings by kind: transmission, server, port, protocol, send interval (s).
    static string[] settings = { "201,LAN", "202,127.0.0.1", "203,5000", "204,UDP", "205,60" };
    static DateTime started = DateTime.Now;

    static string Answer(string cmd)
    {
        if (cmd == "#D5001") return "500," + password + "\n";
        if (cmd.StartsWith("#DI")) return cmd == "#DI" + password ? "100," + version + "," + imei + "\n" : "900,NG\n";
        if (cmd == "#DE") return string.Join("\n", settings) + "\n600,OK\n";
        if (cmd == "#DU") return "300," + (int)(DateTime.Now - started).TotalSeconds + "\n";
        return "900,NG\n";
    }

    static void Main(string[] args)
    {
        using (var port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
        {
            var buf = new byte[256];
            int n;
            Console.WriteLine("gateway stand-in on " + args[0]);
            while ((n = port.Read(buf, 0, buf.Length)) > 0)
            {
                foreach (string c in Encoding.UTF8.GetString(buf, 0, n).Split('#'))
                {
                    string cmd = "#" + c.Trim();
                    if (cmd == "#") continue;
                    string reply = Answer(cmd);
                    Console.Write(cmd + " -> " + reply);
                    byte[] b = Encoding.UTF8.GetBytes(reply);
                    port.Write(b, 0, b.Length);
                    port.Flush();
                }
            }
        }
    }
}
