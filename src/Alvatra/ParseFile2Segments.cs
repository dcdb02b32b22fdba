/*
 * Reads an X12 file into a list of segment strings and offers two rewrites of that list. The
 * constructor first calls CheckEdiFile, which validates the fixed-length ISA header and takes the
 * element, component, repetition and segment delimiters from it. It then splits the whole file on
 * the segment delimiter, or on line breaks when that delimiter is CR or LF. SplitFile writes each
 * ISA through IEA interchange to its own file, and FixEmail rejoins segments that an '@' delimiter
 * cut apart. Both work only from Segments and the delimiters set during construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Calvirix.Hipaa.App.Hipaa2ExcelBatchWF.Alvatra
{
    class ParseFile2Segments
    {
        public string Name { get; set; }

        public int Size { get; set; }

        /// <summary>
        /// 某些edi855 中第106個字元已滿是後面直接加換行符號
        /// </summary>
        public bool BlockedFile { get; set; }

        public List<string> Segments { get; set; }

        /// <summary>
        /// Stored segments never contain this character; SplitFile and FixEmail append it again
        /// when writing.
        /// </summary>
        public char SegmentDelimiter { get; private set; }

        public char DeDelimiter { get; private set; }

        public char ComponentDeDelimiter { get; private set; }

        /// <summary>
        /// Set to '\0' when the ISA repetition separator position holds a letter or digit.
        /// </summary>
        public char RepeatingDelimiter { get; set; }


        internal ParseFile2Segments(string sFile)
        {
            Name = sFile;
            Segments = new List<string>();
            // Must run before reading, because it sets SegmentDelimiter and Size and throws on an
            // unusable header, so a bad file stops the constructor here.
            CheckEdiFile();

            // When the segment terminator is itself a line break, each non-empty line is one
            // segment.
            bool isCRLF = (SegmentDelimiter == '\r' || SegmentDelimiter == '\n');
            using (StreamReader reader = new StreamReader(sFile))
            {
                // all SNIP (companion guide) says one segment per line only.
                StringBuilder sb = new StringBuilder(1024);
                while (!reader.EndOfStream)
                {
                    // reader.Read() will return -1 on end of file.
                    // following 2 blocks of code, very similar, avoid repeatedly checking "isCRLF"
                    // inside while loop. 
                    sb.Clear();

                    // Reads up to the next CR or LF; a CRLF pair ends the line at CR, and the LF
                    // then yields an empty segment, which the Length check below drops.
                    if (isCRLF)
                    {
                        int i;
                        while ((i = reader.Read()) >= 0)
                        {
                            char c = (char)i;

                            if (c == '\r' || c == '\n')
                                break;

                            sb.Append(c);
                        }
                    }
                    else
                    {
                        int i;
                        while ((i = reader.Read()) >= 0)
                        {
                            char c = (char)i;

                            // Line breaks are skipped rather than stored, so a file with '~'
                            // followed by CRLF still gives clean segments, and a segment wrapped
                            // across lines is rejoined.
                            if (!isCRLF) // no need to check for c == '\r' || c == '\n' by (! isCRLF)
                            {
                                if (c == SegmentDelimiter)
                                    break;

                                if (c == '\r' || c == '\n')
                                    continue;
                            }

                            sb.Append(c);
                        }
                    }

                    // Trimming removes surrounding whitespace, and empty results, such as blank
                    // text after the last terminator, are not stored.
                    string s = sb.ToString().Trim();
                    if (s.Length > 0)
                        Segments.Add(s);
                } // while( ! reader.EndOfStream )
            } // using( StreamReader reader = new StreamReader( sFile ) )
        }

        /// <summary>
        /// Defaults the delimiters to '*', '~' and ':', then overrides them from the header,
        /// throwing on any layout it cannot read.
        /// </summary>
        void CheckEdiFile()
        {
            Size = 0;
            DeDelimiter = '*';
            SegmentDelimiter = '~';
            ComponentDeDelimiter = ':';

            // Read enough but no more than a 111-char ISA + 8 CrLfs.
            const int ISALength = 128;
            // 128 characters leave room for the 106-character ISA plus the line breaks that a
            // blocked file inserts within it.
            char[] ISA = new char[ISALength];

            using (StreamReader reader = new StreamReader(Name))
            {
                char[] buf = new char[256]; // no need to over read.
                if (reader.BaseStream.Length > int.MaxValue)
                    throw new Exception("File exceed  2TB size.");

                // Size is the stream's byte length, not a character count.
                Size = Convert.ToInt32(reader.BaseStream.Length);

                // A single Read call supplies the header; leading spaces, CR and LF are skipped,
                // and copying stops once 128 characters are collected.
                int count = reader.Read(buf, 0, 256);
                bool bLeadingCrLf = true;
                int k = 0;
                for (int i = 0; i < count; i++)
                {
                    char ch = buf[i];
                    // skip leading cr, lf, space
                    if (bLeadingCrLf)
                    {
                        if (ch == ' ' || ch == '\n' || ch == '\r')
                            continue;

                        bLeadingCrLf = false;
                    }

                    ISA[k++] = ch;
                    if (k >= ISALength)
                        break;
                }

                // Fewer than 128 usable characters in the first read means the file cannot hold a
                // complete header.
                if (k < ISALength)
                    throw new Exception("Input file is too small.");
            }

            // Only positions 22 to 89 are checked. A CR or LF there marks a blocked file whose
            // header is wrapped across lines, while any other control character is rejected with
            // its 1-based position.
            for (int i = 22; i < 90; i++) // just sample a few, no need loop the entire ISA.
                if (char.IsControl(ISA[i]))
                    if (ISA[i] == '\n' || ISA[i] == '\r')
                    {
                        BlockedFile = true;
                        break;
                    }
                    else
                        throw new Exception("Invalid control character detected at " + (i + 1).ToString() + " th character in ISA segment.");

            // 104	Element Sep	offset = 4+99+1-1 = 103. ( 4 = ISA DE ) 
            // 105	SegDelimiter offset = 4+99+2-1 = 104. ( 2 = chars of 105 & CR/LF)
            char[] ISA106 = new char[106];
            int j = 0;
            if (BlockedFile)
            {
                // For a blocked file, line breaks in the first 120 characters are dropped until
                // 106 characters are collected; if too few remain, j stays under 106 and the check
                // below throws.
                for (int i = 0; i < 120; i++)
                {
                    char ch = ISA[i];
                    switch (ch)
                    {
                        case '\n':
                        case '\r':
                            continue;
                    }

                    ISA106[j++] = ch;
                    if (j == 106)
                        break;
                }
            }
            else // normal edi file use fixed length ISA.
            {
                // Otherwise the header is taken as it stands: ISA, 16 elements of fixed width
                // totalling 86 characters, 16 element separators and the segment terminator make
                // exactly 106 characters.
                for (int i = 0; i < 106; i++)
                    ISA106[j++] = ISA[i];
            }

            if (j != 106)
                throw new Exception("Invalid ISA segment detected.");

            string ISA106String = new string(ISA106, 0, 3);
            if (ISA106String.ToUpper() != "ISA")
                throw new Exception("ISA Segemnt not found in the input file");

            // Offsets follow the fixed layout: index 3 is the first element separator, 82 is
            // ISA11, 104 is ISA16 and 105 is the segment terminator.
            DeDelimiter = ISA106[3];
            ComponentDeDelimiter = ISA106[104];
            SegmentDelimiter = ISA106[105];
            // A letter or digit at ISA11 means no repetition separator is in use.
            if (System.Char.IsLetterOrDigit(ISA106[82]))
                RepeatingDelimiter = '\0'; // Repeating delimiter is not used. 
            else
                RepeatingDelimiter = ISA106[82];

            // Looks good. Parse ISA for each column. 
            String s = new string(ISA106);
            // The split yields 17 parts, ISA and its 16 elements; the last part is ISA16 plus the
            // segment terminator, which is why field 16 must be 2 characters long.
            string[] flds = s.Split(DeDelimiter);
            if (flds.Length != 17)
                throw new Exception("Invalid ISA segment, incorrect number of fields.");

            string BadField = null;
            for (int i = 0; i < 17; ++i)
            {
                // Each field is checked against its fixed ISA width, and the first mismatch throws
                // with the field name and the length found.
                int len = flds[i].Length;

                switch (i)
                {
                    case 0:
                        if (len != 3)
                            BadField = "ISA segment ID";
                        break;
                    case 1:
                        if (len != 2)
                            BadField = "Authorization Qualifier";
                        break;
                    case 2:
                        if (len != 10)
                            BadField = "Authorization Information";
                        break;
                    case 3:
                        if (len != 2)
                            BadField = "Security Information Qualifier";
                        break;
                    case 4:
                        if (len != 10)
                            BadField = "Security Information";
                        break;
                    case 5:
                        if (len != 2)
                            BadField = "Sender Interchange ID Qualifier";
                        break;
                    case 6:
                        if (len != 15)
                            BadField = "Sender Interchange ID";
                        break;
                    case 7:
                        if (len != 2)
                            BadField = "Receiver Interchange ID Qualifier";
                        break;
                    case 8:
                        if (len != 15)
                            BadField = "Receiver Interchange ID";
                        break;
                    case 9:
                        if (len != 6)
                            BadField = "Interchange Date";
                        break;
                    case 10:
                        if (len != 4)
                            BadField = "Interchange Time";
                        break;
                    case 11:
                        if (len != 1)
                            BadField = "Repetition Separator";
                        break;
                    case 12:
                        if (len != 5)
                            BadField = "Interchange Control Version Number";
                        break;
                    case 13:
                        if (len != 9)
                            BadField = "Interchange Control Number";
                        break;
                    case 14:
                        if (len != 1)
                            BadField = "Ack Requested flag";
                        break;
                    case 15:
                        if (len != 1)
                            BadField = "Usage Indicator";
                        break;
                    case 16:
                        if (len != 2)
                            BadField = "Component Element Separator";
                        break;
                }

                if (BadField != null)
                    throw new Exception(String.Format("Invalid ISA segment, {0} has incorrect length:{1}", BadField, len));
            } // for each ISA Field
        }

        /// <summary>
        /// As of 2019/8/2 This is the only way to deal with 
        /// 'Too many functional group header'.
        /// 
        /// If the input file is malformed, use this function to 
        /// output new file. after split.
        /// </summary>
        /// <param name="infile"></param>
        /// <param name="outFolder"></param>
        /// <returns></returns>
        internal List<string> SplitFile(string infile, string outFolder)
        {
            // Interchanges are recognised by their segment ID followed by the element separator,
            // so a segment ID such as ISAX is not taken for ISA.
            List<string> outFiles = new List<string>();
            string sISA = "ISA" + DeDelimiter;
            string sIEA = "IEA" + DeDelimiter;

            StringBuilder sb = new StringBuilder(10 * 1000);

            // State 1 skips segments until an ISA starts an interchange; state 2 collects segments
            // until the IEA that closes it. Segments outside any interchange, and a final
            // interchange with no IEA, are not written.
            int state = 1;
            int NthFile = 1;
            foreach (var line in this.Segments)
            {
                switch (state)
                {
                    case 1:
                        if (line.StartsWith(sISA))
                        {
                            sb.Clear();
                            sb.Append(line + SegmentDelimiter + Environment.NewLine);
                            state = 2;
                        }
                        break;
                    case 2:
                        sb.Append(line + SegmentDelimiter + Environment.NewLine);

                        if (line.StartsWith(sIEA))
                        {
                            // Write out file and state
                            string outfile = Util.DiskIO.NthFileName(Path.Combine(outFolder, Path.GetFileName(infile)), NthFile++);
                            // Each segment is written with its terminator and a newline, and files
                            // are numbered from 1 through DiskIO.NthFileName, based on the input's
                            // name in outFolder.
                            File.WriteAllText(outfile, sb.ToString());
                            outFiles.Add(outfile);
                            sb.Clear();
                            state = 1;
                        }
                        break;
                }
            }

            // An input with no complete interchange returns an empty list.
            return outFiles;

        }
        /// <summary>
        /// Watch out *, ~ as component and segment delimiter 
        /// before call this method.
        /// </summary>
        /// <param name="infile"></param>
        /// <param name="outfile"></param>
        internal void FixEmail(string infile, string outfile)
        {
            // ignore if we dont' have @ of segment delimiter.
            if (SegmentDelimiter != '@')
                return; 
            // Acts only when the segment delimiter is '@', in which case an email address in an
            // RDM segment is cut in two.
            bool isChanged = false; 
            List<string> outLines = new List<string>( ); 
            for( int i = 0; i < Segments.Count; i ++ )
            {
                string seg = Segments[ i ];
                // The pattern is an RDM segment followed two segments later by LX, that is: RDM,
                // then the part after the '@', then LX.
                if( seg.Substring(0, 3) == "RDM" 
                    && ( i + 2 < Segments.Count ) 
                    && Segments[ i + 2 ].Substring( 0, 2 ) == "LX" 
                )
                {
                    seg = seg + "-at-" + Segments[ i + 1]; // fix email
                    i ++; 
                    isChanged = true; 
                }

                outLines.Add( seg ); 
            }

            // Nothing is written when no segment was joined, so files without this pattern keep
            // their content.
            if( isChanged )
            {
                // Save the file
                File.Delete( infile );
                StringBuilder sb = new StringBuilder( ); 
                foreach( var line in outLines )
                {
                    sb.Append( line + SegmentDelimiter + System.Environment.NewLine );
                }

                // The file is deleted first and then appended to, so when infile and outfile are
                // the same path, the result holds only the rebuilt segments, each followed by '@'
                // and a newline.
                File.AppendAllText(outfile, sb.ToString());
            }
        }
    }
}
