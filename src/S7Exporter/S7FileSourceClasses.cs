/*
 * Finds block sources in text files under a project's folder and indexes them by block name.
 * CollectCode builds the dictionary once by walking the directory that contains ProjectPath and
 * all of its subfolders. Each .SCL or GR7 file is cut into blocks: a block starts at a line that
 * begins with a block keyword and ends at the matching "end_" line. Each block becomes an
 * S7FileSource that holds its text, the file time, the language, the kind and, when a
 * RuntimeBlock: line is present, an address. Blocks and the lookups read the dictionary, so
 * CollectCode must run first, because sources stays null until then.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace S7Exporter
{
    public class S7FileSource
    {
        public enum SourceType {  SCL, G7 }
        public enum SourceKind { FB, DB, OB, FC, DT }

        public string Name { get; private set; }
        public string Location { get; private set; }
        public string Code { get; private set; }
        public DateTime LastUpdate { get; private set; }
        public SourceType ProgrammingLanguage { get; private set; }
        public SourceKind Kind { get; private set; }
        /// <summary>
        /// Stays null unless DefineBlockAddress accepts a value, and GetBlockByAddress skips blocks
        /// that have none.
        /// </summary>
        public string BlockAddress { get; private set; }

        /// <summary>
        /// Throws ArgumentException when Name, Location or Code is null or empty, or when no file
        /// exists at Location. BlockAddress is not set here.
        /// </summary>
        public S7FileSource(string Name, string Location, string Code, DateTime UpdateDate, SourceType ProgrammingLanguage, SourceKind BlockKind)
        {
            if (String.IsNullOrEmpty(Name) || String.IsNullOrEmpty(Location) || String.IsNullOrEmpty(Code))
            {
                throw new ArgumentException("None of the arguments can be null and/or empty");
            }
            if (!File.Exists(Location))
            {
                throw new ArgumentException("The file location '" + Location + "' is not valid");
            }
            this.Name = Name;
            this.Location = Location;
            this.Code = Code;
            this.LastUpdate = UpdateDate;
            this.ProgrammingLanguage = ProgrammingLanguage;
            this.Kind = BlockKind;
        }

        public void DefineBlockAddress(string Address)
        {
            // The address is upper-cased and kept only if it starts with OB, FB, FC or DB. For
            // example, "fb12" is stored as "FB12", while "T5" is dropped without error and any
            // earlier address is kept.
            Address = Address.ToUpper();
            if (Address.StartsWith("OB") || Address.StartsWith("FB") || Address.StartsWith("FC") || Address.StartsWith("DB"))
            {
                this.BlockAddress = Address;
            }
        }
    }

    class SclAndG7SourcesEnumerator
    {
        /// <summary>
        /// Keyed by the block name taken from a lower-cased line, so each name has one entry.
        /// </summary>
        protected Dictionary<string, S7FileSource> sources;
        protected string ProjectPath;
        /// <summary>
        /// Builds a new array from the dictionary values on every read.
        /// </summary>
        public S7FileSource[] Blocks { get => sources.Values.ToArray(); }


        public SclAndG7SourcesEnumerator(string S7ProjectPath)
        {
            ProjectPath = S7ProjectPath;
            sources = null;
        }


        protected S7FileSource.SourceKind FindKindByKeyword(string LineToAnalyze)
        {
            // Unknown keywords fall back to FC. "function_block" is tested before "function"
            // because "function" is its prefix and would otherwise match first.
            S7FileSource.SourceKind kind = S7FileSource.SourceKind.FC;
            if (LineToAnalyze.StartsWith("function_block")) kind = S7FileSource.SourceKind.FB;
            else if (LineToAnalyze.StartsWith("function")) kind = S7FileSource.SourceKind.FC;
            else if (LineToAnalyze.StartsWith("type")) kind = S7FileSource.SourceKind.DT;
            else if (LineToAnalyze.StartsWith("data_block")) kind = S7FileSource.SourceKind.DB;
            else if (LineToAnalyze.StartsWith("organization_block")) kind = S7FileSource.SourceKind.OB;
            return kind;
        }


        protected void AnalyzeSource(string PathToTheSource, S7FileSource.SourceType ProgrammingLanguage)
        {
            // Lines are read with the system default encoding.
            string[] Lines = File.ReadAllLines(PathToTheSource, Encoding.Default);
            string SourceName = "";
            StringBuilder Source = new StringBuilder();
            string BlockKind = "";
            string BlockAddress = null;

            for (int i = 0; i < Lines.Length; i++)
            {
                // Keywords are detected on a trimmed, lower-case copy, so names taken from it are
                // lower-case too. Source keeps the original lines unchanged.
                string Line = Lines[i].Trim().ToLower();

                if (Line.StartsWith("function_block") || Line.StartsWith("type") || Line.StartsWith("data_block")
                    || Line.StartsWith("function") || Line.StartsWith("organization_block"))
                {
                    // On va extraire le nom du bloc
                    string[] comps = Line.Split(' ');
                    // The first word becomes the keyword used to find the closing line: for
                    // example, "function_block" is closed by a line that contains
                    // "end_function_block".
                    BlockKind = comps[0];
                    SourceName = "";
                    BlockAddress = null;
                    // The name is the first non-empty word after the keyword. Empty entries appear
                    // when the words are separated by repeated spaces.
                    for (int u = 1 ; u < comps.Length ; u++)
                    {
                        if (comps[u].Trim().Length > 0)
                        {
                            SourceName = comps[u].Trim();
                            break;
                        }
                    }

                    // Example: "\"Motor\":" becomes "motor" after the colon cut; a quoted name is
                    // taken whole from the line, so "\"Main Motor\"" keeps its space.
                    if (SourceName.Contains(":")) { SourceName = SourceName.Substring(0, SourceName.IndexOf(':')); }
                    if (SourceName.StartsWith("\"")) { SourceName = Line.Split('"')[1]; }
                    Source.Clear();
                    Source.Append(Lines[i]);

                    // On va maintenant rechercher la fin du programme
                    do
                    {
                        // The loop moves past the header before testing, so the header is never
                        // taken as the end line. If the file runs out first, the block is kept
                        // with the lines gathered so far.
                        i++;
                        if (i >= Lines.Length) break;
                        Source.Append("\n" + Lines[i]);

                        if (Lines[i].Contains("RuntimeBlock:"))
                        {
                            var splits = Lines[i].Split(':');
                            if (splits.Length == 2)
                            {
                                BlockAddress = splits[1];
                                // Example: "RuntimeBlock: FB 12" splits into two parts, and the
                                // filter keeps only the letters F, C, B, O and D (in either case)
                                // and digits, giving "FB12". A line with more than one colon
                                // leaves the address unset.
                                BlockAddress = Regex.Replace(BlockAddress, "[^FCBOD0-9]", "", RegexOptions.IgnoreCase);
                            }
                        }

                    } while (!Lines[i].Trim().ToLower().Contains("end_" + BlockKind) && i < Lines.Length);


                    // Bon, il y a deux choses à faire
                    // d'abord supprimer le bloc s'il est déjà là
                    if (!sources.ContainsKey(SourceName) || !(sources[SourceName].LastUpdate > File.GetLastWriteTime(PathToTheSource)))
                    {
                        // The stored entry is replaced unless its time is newer than this file's
                        // time. If the same name appears twice in one file, the times are equal,
                        // so the later block wins. Remove does nothing when the name is absent.
                        sources.Remove(SourceName);
                        // puis ajouter le bloc
                        S7FileSource source = new S7FileSource(SourceName, PathToTheSource, Source.ToString(), File.GetLastWriteTime(PathToTheSource), ProgrammingLanguage, FindKindByKeyword(BlockKind));
                        // DefineBlockAddress may still reject the filtered text, which leaves
                        // BlockAddress null.
                        if (!String.IsNullOrEmpty(BlockAddress))
                        {
                            source.DefineBlockAddress(BlockAddress);
                        }
                        sources.Add(SourceName, source);
                    }
                }
            }
        }

        /// <summary>
        /// Files directly in the folder are analysed before its subfolders are visited, depth
        /// first. The suffix tests ignore case, and the G7 test matches any name ending in GR7,
        /// with or without a dot.
        /// </summary>
        protected void CollectIntoFolder(string FolderPath)
        {
            foreach (string fileName in Directory.EnumerateFiles(FolderPath))
            {
                if (fileName.ToUpper().EndsWith(".SCL"))
                {
                    AnalyzeSource(fileName, S7FileSource.SourceType.SCL);
                }
                else if (fileName.ToUpper().EndsWith("GR7"))
                {
                    AnalyzeSource(fileName, S7FileSource.SourceType.G7);
                }
            }
            foreach (string subFolderPath in Directory.EnumerateDirectories(FolderPath))
            {
                CollectIntoFolder(subFolderPath);
            }
        }

        public void CollectCode()
        {
            // Later calls return at once, so files changed after the first collection are not read
            // again.
            if (sources != null) return;
            sources = new Dictionary<string, S7FileSource>();
            // The search starts at the parent folder of ProjectPath, so ProjectPath is taken as a
            // file path.
            CollectIntoFolder(Path.GetDirectoryName(ProjectPath));
        }

        public bool IsCurrentBlockVersionTheSameThanCode(string BlockName, string Version)
        {
            S7FileSource sourceFile = GetBlockByName(BlockName);
            if (sourceFile != null)
            {
                // Example: a line "VERSION : 0.1" yields "0.1", and the method reports whether
                // Version equals that text exactly. Only the first match counts and the pattern is
                // case-sensitive. A missing block or a block without a VERSION line gives true.
                Regex VERSIONextractorR = new Regex("VERSION *: *([0-9]+\\.?[0-9]*)");
                Match VERSIONMatch = VERSIONextractorR.Match(sourceFile.Code);
                if (VERSIONMatch.Success)
                {
                    return Version.Equals(VERSIONMatch.Groups[1].Value);
                }
            }
            return true;
        }

        public S7FileSource GetBlockByName(string Name)
        {
            foreach (var block in Blocks)
            {
                // Both sides are lower-cased before comparing. The first match in dictionary order
                // is returned, or null when there is none.
                if (block.Name.ToLower().Equals(Name.ToLower()))
                {
                    return block;
                }
            }
            return null;
        }

        public S7FileSource GetBlockByAddress(string Address)
        {
            foreach (var block in Blocks)
            {
                // Blocks without an address are skipped, and the comparison ignores case. The
                // result is null when nothing matches.
                if (block.BlockAddress != null && block.BlockAddress.ToLower().Equals(Address.ToLower()))
                {
                    return block;
                }
            }
            return null;
        }
    }
}
