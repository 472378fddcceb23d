using System;
using System.IO;


namespace procIDStatus
{
    /// <summary>
    /// Command-line entry for install scripts. The first argument picks a mode by substring match
    /// and the exit code is the result the calling script reads.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {            
        try
        {
            
                Console.WriteLine("args is:");
                for (int i = 0; i < args.Length; i++)
                {
                    Console.WriteLine("args[" + i + "] is: " + args[i]);
                }

                // check to see if an argument was passed in
                if (args.Length > 1)
                {
                    // program was called to do a process check
                    if (args[0].Contains("/c"))
                    {
                        int retValue = doProcessCheck(args);
                        Environment.Exit(retValue);
                    }
                    // program was called to do a process kill
                    else if (args[0].Contains("/k"))
                    {
                        int retValue = doProcessKill(args);
                        Environment.Exit(retValue);
                    }
                    // program was called to do a folder copy
                    else if (args[0].Contains("/m"))
                    {
                        CopyFolder(args[1], args[2]);
                        // Copy, find and path modes always exit with 1. Success and failure are
                        // not told apart by the exit code.
                        Environment.Exit(1);
                    }
        // program was called to find the install cmd
                    else if (args[0].Contains("/f"))
                    {
                        findInstallCMD(args);
                        Environment.Exit(1);
                    }
                    // program was called to find the folder path that the install lives in
                    else if (args[0].Contains("/d"))
                    {
                        deletePath("C:\\", args);
                        Environment.Exit(1);
                    }

                    else if (args[0].Contains("/e"))
                    {
                        findDeletePath(args);
                        Environment.Exit(1);
                    }
                }
                // did not provide an argument
                else
                {
                    Environment.Exit(-1);
                }


        }
        
        catch (Exception e)
        {
            // Any exception ends the program here without calling Exit, so the process returns 0.
            // FileMode.Create keeps only the last error, and the logs folder must already exist.
            FileStream fs = new FileStream("c:\\system.sav\\logs\\procIDerror.txt", FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs);
            sw.Write("Exception in prodID: " + e.Message);
            sw.Close();
        }
        }

        public static void findDeletePath(string[] args) {

            string sourceFolder = args[1];
            string destFolder = args[2];
            // The output is the parent folder of args[1]. For example, "D:\\pkg\\setup.exe" gives
            // "D:\\pkg".
            writeToFile(Path.GetDirectoryName(args[1]), args);
        }

    /// <summary>
    /// Returns 1 when a running process has the id given in args[1], and 0 otherwise. The match is
    /// an exact string compare, so " 42" or "042" does not match 42.
    /// </summary>
    public static int doProcessCheck(string[] args)
    {
            Console.WriteLine("In process check");  
            // Get an array of all the processes running
            System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();

            Console.WriteLine("processlist is:");
            for (int i = 0; i < processlist.Length; i++)
            {
                Console.WriteLine("processlist[" + i + "] is: " + processlist[i].Id + " - " + processlist[i]);
            }
            
            // find out if this processID is in the list            
        for( int i = 0; i < processlist.Length; i++){
            if (args[1].Equals(System.Convert.ToString(processlist[i].Id)))
            { 
                Console.WriteLine("Found the process!!!!!!");

                return 1;
            }
        }
        Console.WriteLine("DID NOT FIND the process!!!!!!");        
        return 0;
    }


    /// <summary>
    /// Kills the running process whose id is given in args[1] and returns 1, or returns 0 when no
    /// process has that id. The match is the same exact string compare as the check.
    /// </summary>
    public static int doProcessKill(string[] args)
        {
            Console.WriteLine("In process kill");
            // Get an array of all the processes running
            System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();

            // find this processID in the list and kill it
            for (int i = 0; i < processlist.Length; i++)
            {
                if (args[1].Equals(System.Convert.ToString(processlist[i].Id)))
                {
                    Console.WriteLine("Killing the process!!!!!!");
                    processlist[i].Kill();
                    return 1;
                }
            }
            Console.WriteLine("DID NOT FIND the process to kill!!!!!!");
            return 0;
        }



        /// <summary>
        /// Copies the tree depth first. File.Copy does not overwrite, so a file that already exists
        /// at the destination throws and stops the copy partway.
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }
            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string name = Path.GetFileName(file);
                string dest = Path.Combine(destFolder, name);
                Console.WriteLine("Copying " + name + " to " + dest);
                File.Copy(file, dest);
            }
            string[] folders = Directory.GetDirectories(sourceFolder);
            foreach (string folder in folders)
            {
                string name = Path.GetFileName(folder);
                string dest = Path.Combine(destFolder, name);
                CopyFolder(folder, dest);
            }
        }

        /// <summary>
        /// Scans .bto files in args[1] and then its subfolders. Each match rewrites the output
        /// file, so only the last command found stays in it.
        /// </summary>
        public static void findInstallCMD(string[] args) {
            string sourceFolder = args[1];
            string destFolder = args[2];

            // get all the files
            string[] filesByExtension =  Directory.GetFiles(sourceFolder);
        
            // loop through all the files in the sourceFolder
            for (int i = 0; i < filesByExtension.Length; i++)
            {
                if (Path.GetExtension(filesByExtension[i]).Equals(".bto")) {
                    StreamReader sr = new StreamReader(Path.GetFullPath(filesByExtension[i])); 
                    string currLine = "";
                    while ((currLine = sr.ReadLine()) != null)
                    {
                        // looking for the line @singleobj cmd.exe /c
                        if (currLine.ToLower().Contains("@singleobj cmd.exe /c"))
                        {
                            // The search here ignores case, so it finds the same text the
                            // lowercase test above matched. Only the first occurrence is removed.
                            int cmdIndex = currLine.IndexOf("@SingleObj cmd.exe /c", StringComparison.OrdinalIgnoreCase);
                            if (cmdIndex >= 0)
                            {
                                currLine = currLine.Remove(cmdIndex, "@SingleObj cmd.exe /c".Length);
                            }
                            currLine = currLine.Trim() ;
                            writeToFile(currLine, args);
                            
                        }
                    }
                    sr.Close();
                }
            }

            
            // get all the directories
            string[] directoryEntries = Directory.GetDirectories(sourceFolder);
            
            // loop through all the subdirectories of the sourceFolder
            foreach (string directory in directoryEntries)
            {
                Path.GetFullPath(directory);
                // This reuses the caller's array. Once the recursion finishes, args[1] holds the
                // last subfolder visited rather than the original source.
                args[1] = directory;
                findInstallCMD(args);
            }


        }

        /// <summary>
        /// Rebuilds the path under sourceFolder from the "swsetup" segment onward and outputs its
        /// parent folder. For example, "E:\\x\\SWSETUP\\app\\run.bat" gives "C:\\SWSETUP\\app". A
        /// path without "swsetup" makes the index -1, and Substring then throws.
        /// </summary>
        public static void deletePath(string sourceFolder, string[] args) {
            string namedInstallationDelDir = args[1];
            string destFolder = args[2];

            int indexOfSwsetup = namedInstallationDelDir.ToLower().IndexOf("swsetup");
            string formattedDelPath = sourceFolder + namedInstallationDelDir.Substring(indexOfSwsetup, namedInstallationDelDir.Length-indexOfSwsetup);

            string formattedDelDir = formattedDelPath.Substring(0, formattedDelPath.LastIndexOf("\\"));

            writeToFile(formattedDelDir, args);

        }

        /// <summary>
        /// Replaces the contents of the file named by args[2] with text and adds no newline.
        /// </summary>
        public static void writeToFile(string text, string[] args) {
            Console.WriteLine("Writing " + text + " to file " + args[2]);
            StreamWriter sw;
            FileStream fs;

            fs = new FileStream(args[2], FileMode.Create,
                FileAccess.Write );
            sw = new StreamWriter (fs);

            sw.Write(text);

            sw.Close();

        }
    }
}
