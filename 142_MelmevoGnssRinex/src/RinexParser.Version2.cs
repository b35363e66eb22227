using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Melmevo.Gnss.Rinex.V2;

namespace Melmevo.Gnss.Rinex
{
    using System;
    using System.IO;

    // ReSharper disable once ClassCanBeSealed.Global
    public partial class RinexParser : IRinexParser
    {
        public void FileTypeAndVersionFromHeader(StreamReader reader, out double version, out FileType fileType)
        {
            if (reader.BaseStream.CanSeek)
            {
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
            }

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length >= 80)
                {
                    var last20 = line.Substring(60, line.Length - 60);
                    switch (last20)
                    {
                        case "RINEX VERSION / TYPE":
                            var (item1, item2) = ParseVersionAndFileType(line);
                            version = item1;
                            fileType = item2;
                            return;
                        case "END OF HEADER       ":
                            version = -1;
                            fileType = FileType.Unknown;
                            return;
                    }
                }
            }

            version = -1;
            fileType = FileType.Unknown;
        }

        private (double, FileType) ParseVersionAndFileType(string line)
        {
            _ = double.TryParse(line.AsSpan(0, 9), NumberStyles.Float, CultureInfo.InvariantCulture, out var version);
            var fileType = Enum.GetValues(typeof(FileType))
                .Cast<FileType>()
                .Where(ft => line[20] == (ushort)ft)
                .FirstOrDefault();

            return (version, fileType);
        }

        public FileType FileTypeFromFileName(string filename)
        {
            // We must read the last character. The RINEX convention indicates
            // that the file extension should be a numeric <int>n, plus a single letter,
            // based on the type of data it contains.
            char lastChar = string.IsNullOrEmpty(filename) ? '\0' : char.ToUpper(filename[filename.Length - 1]);
            return Enum.GetValues(typeof(FileType))
                .Cast<FileType>()
                .Where(ft => lastChar == (ushort)ft)
                .FirstOrDefault();
        }

#if RINEX_V2_OWN_LOAD // Load is built from RinexParser.cs (it reads version 2 and 4 files)
        public object Load(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return this.Parse(stream, FileTypeFromFileName(path));
            }
        }

#endif

        public object Parse(Stream stream, FileType fileType = FileType.Unknown, string rinexVersionTypeHeaderString = null)
        {
            using (var reader = new StreamReader(stream))
            {
                return (this.Parse(reader, fileType, rinexVersionTypeHeaderString));
            }
        }

        public object Parse(StreamReader reader, FileType fileType = FileType.Unknown, string rinexVersionTypeHeaderString = null)
        {
            double version;
            FileType indicatedFileType;
            if (rinexVersionTypeHeaderString == null)
            {   
                this.FileTypeAndVersionFromHeader(reader, out version, out indicatedFileType);
            }
            else
            {
                (version, indicatedFileType) = ParseVersionAndFileType(rinexVersionTypeHeaderString);
            }

            if ((ushort)indicatedFileType == 0)
            {
                indicatedFileType = fileType;
            }
            var strategy = ParsingStrategyFactory.GetStrategy(version, indicatedFileType);
            if (strategy != null)
            {
                return strategy.Parse(reader);
            }
            return null;
        }


        public object Parse(Stream stream, byte fileType = 0,
            string rinexVersionTypeHeaderString = null)
        {
            var fileTypeAsFt = (FileType)(ushort)fileType;
            return this.Parse(stream, fileTypeAsFt, rinexVersionTypeHeaderString);
        }
    }
}
