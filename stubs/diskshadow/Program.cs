// Stand-in for the Windows diskshadow program (Volume Shadow Copy Service tool) that "AdvBackup 1"
// runs as  diskshadow -s "<script>". It reads the script and, for each command, prints the command
// ("-> ...") and what it did. Shadow copies are bookkeeping only: "create" gives each added volume a
// new shadow ID (set as the volume's alias, so %alias% works later) and writes the shadow set to the
// "set metadata" file; "exec" runs the named file with /bin/sh.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DiskShadow
{
    static class Program
    {
        static int Main(string[] args)
        {
            int s = Array.FindIndex(args, x => x.Equals("-s", StringComparison.OrdinalIgnoreCase) || x.Equals("/s", StringComparison.OrdinalIgnoreCase));
            if (s < 0 || s + 1 >= args.Length || !File.Exists(args[s + 1].Replace('\\', '/')))
            {
                Console.WriteLine("The script file name is not valid.");
                return 1;
            }
            Console.WriteLine("DiskShadow stand-in");
            Console.WriteLine("On computer:  " + Environment.MachineName + ",  " + DateTime.Now);
            var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var volumes = new List<string[]>();              // { volume, alias }
            var shadows = new Dictionary<string, string>();  // shadow ID -> volume
            var exposed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string metadata = null;
            int errors = 0;
            foreach (string raw in File.ReadAllLines(args[s + 1].Replace('\\', '/')))
            {
                string line = raw.Trim();
                if (line == "" || line.StartsWith("#") || line.StartsWith("rem ", StringComparison.OrdinalIgnoreCase))
                    continue;
                Console.WriteLine("-> " + line);
                foreach (var a in aliases)
                    line = line.Replace("%" + a.Key + "%", a.Value);
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string cmd = w[0].ToLowerInvariant(), sub = w.Length > 1 ? w[1].ToLowerInvariant() : "";
                if (cmd == "exit")
                    break;
                else if (cmd == "set" && w.Length > 2)
                {
                    string value = string.Join(" ", w.Skip(2)).Trim('"');
                    if (sub == "metadata") metadata = value;
                    Console.WriteLine("The " + sub + " is set to " + value + ".");
                }
                else if ((cmd == "begin" || cmd == "end") && sub == "backup")
                    Console.WriteLine(cmd == "begin" ? "Backup started." : "Backup ended.");
                else if (cmd == "add" && sub == "volume" && w.Length > 2)
                {
                    string alias = w.Length > 4 && w[3].Equals("alias", StringComparison.OrdinalIgnoreCase) ? w[4] : null;
                    volumes.Add(new[] { w[2], alias });
                    Console.WriteLine("Volume " + w[2] + " added to the shadow copy set" + (alias != null ? " as " + alias : "") + ".");
                }
                else if (cmd == "create")
                {
                    if (volumes.Count == 0) { Console.WriteLine("COMMAND ERROR: no volumes were added to the shadow copy set."); errors++; continue; }
                    string set = "{" + Guid.NewGuid() + "}";
                    var lines = new List<string> { "Shadow copy set ID " + set };
                    foreach (string[] v in volumes)
                    {
                        string id = "{" + Guid.NewGuid() + "}";
                        shadows[id] = v[0];
                        lines.Add("Shadow copy ID " + id + " of volume " + v[0]);
                        if (v[1] != null)
                        {
                            aliases[v[1]] = id;
                            Console.WriteLine("Alias " + v[1] + " for shadow ID " + id + " set as environment variable.");
                        }
                    }
                    aliases["VSS_SHADOW_SET"] = set;
                    Console.WriteLine("Alias VSS_SHADOW_SET for shadow set ID " + set + " set as environment variable.");
                    lines.ForEach(Console.WriteLine);
                    Console.WriteLine("Number of shadow copies created: " + volumes.Count);
                    if (metadata != null)
                        File.WriteAllLines(metadata.Replace('\\', '/'), lines);
                    volumes.Clear();
                }
                else if (cmd == "expose" && w.Length > 2 && shadows.ContainsKey(w[1]))
                {
                    exposed[w[2]] = w[1];
                    Console.WriteLine("The shadow copy " + w[1] + " of volume " + shadows[w[1]] + " was successfully exposed as " + w[2] + ".");
                }
                else if (cmd == "unexpose" && w.Length > 1 && exposed.Remove(w[1]))
                    Console.WriteLine("The shadow copy exposed as " + w[1] + " is no longer exposed.");
                else if (cmd == "delete" && sub == "shadows")
                {
                    var gone = shadows.Keys.Where(id => w.Length < 3 || w[2].Equals("all", StringComparison.OrdinalIgnoreCase) || w.Contains(id)).ToList();
                    gone.ForEach(id => shadows.Remove(id));
                    Console.WriteLine("Number of shadow copies deleted: " + gone.Count);
                }
                else if (cmd == "list" && sub == "shadows")
                {
                    foreach (var sh in shadows)
                        Console.WriteLine("Shadow copy ID " + sh.Key + " of volume " + sh.Value);
                    Console.WriteLine("Number of shadow copies listed: " + shadows.Count);
                }
                else if (cmd == "exec" && w.Length > 1)
                {
                    var p = Process.Start(new ProcessStartInfo("/bin/sh", "\"" + string.Join(" ", w.Skip(1)).Trim('"').Replace('\\', '/') + "\"") { UseShellExecute = false });
                    p.WaitForExit();
                    Console.WriteLine("The script returned " + p.ExitCode + ".");
                    if (p.ExitCode != 0) errors++;
                }
                else if (cmd == "reset")
                {
                    volumes.Clear(); aliases.Clear(); metadata = null;
                    Console.WriteLine("The shadow copy set was reset.");
                }
                else
                {
                    Console.WriteLine("COMMAND ERROR: the command is not valid here: " + line);
                    errors++;
                }
            }
            return errors == 0 ? 0 : 1;
        }
    }
}
