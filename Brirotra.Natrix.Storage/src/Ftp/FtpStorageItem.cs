/*
 * Represents one entry of a Unix-style FTP directory listing, and only Parse builds it, from a
 * single line. Parse splits the line with a regular expression into the mode string, link count,
 * owner, group, size, date and name. It turns the three permission triplets into flags and joins
 * the name onto the listed directory to form the normalized Path.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brirotra.Natrix.Storage.Ftp
{
    public class FtpStorageItem : IStorageItem
    {
        public bool IsDirectory { get; }
        public FtpItemPermission UserPermission { get; }
        public FtpItemPermission GroupPermission { get; }
        public FtpItemPermission OtherPermission { get; }
        public int Number { get; }
        public string User { get; }
        public string Group { get; }
        public DateTime Modified { get; }
        public long Size { get; }
        public string Name { get; }
        public string Path { get; }

        /// <summary>
        /// Read-only status comes from the owner triplet alone; group and other bits are not
        /// consulted.
        /// </summary>
        public bool IsReadOnly => !UserPermission.HasFlag(FtpItemPermission.Write);

        public Uri Source => new Uri($"TODO: NotImplemented");


        private FtpStorageItem(bool isDirectory, FtpItemPermission user, FtpItemPermission group, FtpItemPermission other, int number, string userName, string groupName, DateTime modified, long size, string path, string name)
        {
            IsDirectory = isDirectory;
            UserPermission = user;
            GroupPermission = group;
            OtherPermission = other;
            Number = number;
            User = userName;
            Group = groupName;
            Modified = modified;
            Size = size;
            Name = name;
            Path = path;
        }

        public static FtpStorageItem Parse(string basePath, string line)
        {
            // A line must start with a ten-character mode string such as drwxr-xr-x and carry
            // either an HH:mm time or a four-digit year before the name, which may contain spaces.
            // Any other shape throws ArgumentException.
            var regex = new Regex(@"^(?<Attribute>[drwlxsStT-]{10})\s+(?<Number>\d+)\s+(?<User>\S+)\s+(?<Group>\S+)\s+(?<Size>\d+)\s+(?<Month>\w+)\s+(?<Date>\d+)\s+((?<Time>\d\d:\d\d)|(?<Year>\d\d\d\d))\s+(?<Name>.*)$");
            var match = regex.Match(line);
            if (!match.Success)
            {
                throw new ArgumentException();
            }
            var attribute = match.Groups["Attribute"].Value;
            var number = int.Parse(match.Groups["Number"].Value);
            var user = match.Groups["User"].Value;
            var group = match.Groups["Group"].Value;
            var size = long.Parse(match.Groups["Size"].Value);
            var month = match.Groups["Month"].Value;
            var date = match.Groups["Date"].Value;
            var time = match.Groups["Time"].Value;
            var year = match.Groups["Year"].Value;
            var name = match.Groups["Name"].Value;
            // Link entries show "name -> target", and only the part before the arrow is kept, e.g.
            // "lib -> usr/lib" becomes "lib".
            if (attribute[0] == 'l' && name.Contains(" -> "))
            {
                name = name.Substring(0, name.IndexOf(" -> ", StringComparison.Ordinal));
            }
            // The format comes only from the groups present, giving "MMM d HH:mm" or "MMM d yyyy".
            // Time and year are concatenated because only one of them matches, and rebuilding with
            // single spaces makes the padded listing columns irrelevant.
            string formateString = "";
            if (!string.IsNullOrWhiteSpace(month))
            {
                formateString += " MMM";
            }
            if (!string.IsNullOrWhiteSpace(date))
            {
                formateString += " d";
            }
            if (!string.IsNullOrWhiteSpace(time))
            {
                formateString += " HH:mm";
            }
            if (!string.IsNullOrWhiteSpace(year))
            {
                formateString += " yyyy";
            }
            // With only a time, ParseExact assumes the current year, so a date that lands in the
            // future belongs to the previous year.
            DateTime dateTime = DateTime.ParseExact(month + " " + date + " " + time + year, formateString.Trim(), CultureInfo.InvariantCulture);
            // One day of slack keeps a stamp slightly ahead of the local clock in the current
            // year.
            if (string.IsNullOrWhiteSpace(year) && dateTime > DateTime.Now.AddDays(1))
            {
                dateTime = dateTime.AddYears(-1);
            }
            // Only a leading 'd' marks a directory, so a link pointing at a directory counts as a
            // file.
            var isDir = attribute[0] == 'd';
            string path = Io.PathEx.Normalize(basePath + "/" + name);
            // The permission triplets start at index 1 for the owner, 4 for the group and 7 for
            // others.
            return new FtpStorageItem(isDir, ParsePermission(attribute, 1), ParsePermission(attribute, 4), ParsePermission(attribute, 7), number, user, group, dateTime, size, path, name);
        }

        /// <summary>
        /// Reads three characters from startIndex as r, w and x. Any other character, such as s or
        /// t in the execute slot, leaves that flag unset.
        /// </summary>
        private static FtpItemPermission ParsePermission(string token, int startIndex)
        {
            var result = FtpItemPermission.None;
            if (token[startIndex] == 'r')
            {
                result |= FtpItemPermission.Read;
            }
            if (token[1 + startIndex] == 'w')
            {
                result |= FtpItemPermission.Write;
            }
            if (token[2 + startIndex] == 'x')
            {
                result |= FtpItemPermission.Execute;
            }
            return result;

        }

        public override string ToString() => Name;
    }
}
