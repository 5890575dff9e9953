/*
 * Holds read, write and execute flags for the owner, the group and everyone else, and converts
 * them to and from Unix permission text. The string constructor accepts either an octal digit
 * string or an ls-style listing. ToString produces the numeric form and ToUnixString the
 * nine-character symbolic form. Neither output has the exact shape the constructor reads back.
 * ToUnixString omits the leading type character that the constructor skips, and ToString drops the
 * leading digits the constructor uses to find its offset.
 */
namespace FTP.Data
{
    public class FSRight
    {
        #region Properties

        public bool OwnerCanRead
        {
            get;
            set;
        }

        public bool OwnerCanWrite
        {
            get;
            set;
        }

        public bool OwnerCanExec
        {
            get;
            set;
        }

        public bool GroupCanRead
        {
            get;
            set;
        }

        public bool GroupCanWrite
        {
            get;
            set;
        }

        public bool GroupCanExec
        {
            get;
            set;
        }

        public bool AllCanRead
        {
            get;
            set;
        }

        public bool AllCanWrite
        {
            get;
            set;
        }

        public bool AllCanExec
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The flags default to false anyway; this constructor sets them explicitly, giving no
        /// access to anyone.
        /// </summary>
        public FSRight() 
        {
            this.OwnerCanExec = false;
            this.OwnerCanRead = false;
            this.OwnerCanWrite = false;
            this.GroupCanExec = false;
            this.GroupCanRead = false;
            this.GroupCanWrite = false;
            this.AllCanExec = false;
            this.AllCanRead = false;
            this.AllCanWrite = false;
        }

        /// <summary>
        /// Parses either digits such as "0755" or an ls-style string such as "-rwxr-xr-x"; null
        /// leaves every flag false.
        /// </summary>
        public FSRight(string flags)
        {
            if (flags != null)
            {
                double value;
                if (double.TryParse(flags, out value))
                {
                    // The digit offset depends on the length: four digits skip one leading digit
                    // and five skip two. Any other length, including three digits like "755",
                    // leaves every flag false.
                    int shift = 0;
                    if (flags.Length == 4)
                        shift = 1;
                    else if (flags.Length == 5)
                        shift = 2;

                    if (shift != 0)
                    {
                        // Each digit is read as octal bits: 1 is execute, 2 write, 4 read. For
                        // "0755", shift 1 gives 7 for the owner (read, write, execute) and 5 for
                        // the group and everyone (read, execute); a digit of 8 or 9 sets nothing.
                        int flag = int.Parse(flags[shift].ToString());
                        this.OwnerCanExec = (flag == 7) || (flag == 5) || (flag == 3) || (flag == 1);
                        this.OwnerCanRead = (flag == 7) || (flag == 6) || (flag == 5) || (flag == 4);
                        this.OwnerCanWrite = (flag == 7) || (flag == 6) || (flag == 3) || (flag == 2);

                        flag = int.Parse(flags[shift + 1].ToString());
                        this.GroupCanExec = (flag == 7) || (flag == 5) || (flag == 3) || (flag == 1);
                        this.GroupCanRead = (flag == 7) || (flag == 6) || (flag == 5) || (flag == 4);
                        this.GroupCanWrite = (flag == 7) || (flag == 6) || (flag == 3) || (flag == 2);

                        flag = int.Parse(flags[shift + 2].ToString());
                        this.AllCanExec = (flag == 7) || (flag == 5) || (flag == 3) || (flag == 1);
                        this.AllCanRead = (flag == 7) || (flag == 6) || (flag == 5) || (flag == 4);
                        this.AllCanWrite = (flag == 7) || (flag == 6) || (flag == 3) || (flag == 2);
                    }
                }
                else
                {
                    // Index 0 is the file-type character and is skipped, so at least ten
                    // characters are needed or indexing throws. Any character other than the
                    // expected letter in a slot means no permission.
                    this.OwnerCanRead = flags[1] == 'r';
                    this.OwnerCanWrite = flags[2] == 'w';
                    this.OwnerCanExec = flags[3] == 'x';
                    this.GroupCanRead = flags[4] == 'r';
                    this.GroupCanWrite = flags[5] == 'w';
                    this.GroupCanExec = flags[6] == 'x';
                    this.AllCanRead = flags[7] == 'r';
                    this.AllCanWrite = flags[8] == 'w';
                    this.AllCanExec = flags[9] == 'x';
                }
            }
        }

        public FSRight(bool or, bool ow, bool ox, bool gr, bool gw, bool gx, bool ar, bool aw, bool ax)
        {
            this.OwnerCanRead = or;
            this.OwnerCanExec = ox;
            this.OwnerCanWrite = ow;
            this.GroupCanRead = gr;
            this.GroupCanWrite = gw;
            this.GroupCanExec = gx;
            this.AllCanRead = ar;
            this.AllCanWrite = aw;
            this.AllCanExec = ax;
        }

        public FSRight(FSRight right)
        {
            if (right != null)
            {
                this.OwnerCanRead = right.OwnerCanRead;
                this.OwnerCanExec = right.OwnerCanExec;
                this.OwnerCanWrite = right.OwnerCanWrite;
                this.GroupCanRead = right.GroupCanRead;
                this.GroupCanExec = right.GroupCanExec;
                this.GroupCanWrite = right.GroupCanWrite;
                this.AllCanRead = right.AllCanRead;
                this.AllCanExec = right.AllCanExec;
                this.AllCanWrite = right.AllCanWrite;
            }
        }

        /// <summary>
        /// Compares all nine flags; the argument must not be null.
        /// </summary>
        public bool Equals(FSRight right)
        {
            return right.AllCanExec == this.AllCanExec &&
                   right.AllCanRead == this.AllCanRead &&
                   right.AllCanWrite == this.AllCanWrite &&
                   right.GroupCanExec == this.GroupCanExec &&
                   right.GroupCanRead == this.GroupCanRead &&
                   right.GroupCanWrite == this.GroupCanWrite &&
                   right.OwnerCanExec == this.OwnerCanExec &&
                   right.OwnerCanRead == this.OwnerCanRead &&
                   right.OwnerCanWrite == this.OwnerCanWrite;
        }

        /// <summary>
        /// Builds owner*100 + group*10 + all, e.g. rwxr-xr-x gives 7*100+5*10+5 = "755". With no
        /// owner rights the hundreds digit is lost, so ---r--r-- gives "44".
        /// </summary>
        public override string ToString()
        {
            int flag = 0;
            flag = flag + (this.OwnerCanExec ? 1 : 0) + (this.OwnerCanRead ? 4 : 0) + (this.OwnerCanWrite ? 2 : 0);

            int flag2 = 0;
            flag2 = flag2 + (this.GroupCanExec ? 1 : 0);
            flag2 = flag2 + (this.GroupCanRead ? 4 : 0);
            flag2 = flag2 + (this.GroupCanWrite ? 2 : 0);

            int flag3 = 0;
            flag3 = flag3 + (this.AllCanExec ? 1 : 0);
            flag3 = flag3 + (this.AllCanRead ? 4 : 0);
            flag3 = flag3 + (this.AllCanWrite ? 2 : 0);

            return ((flag * 100) + (flag2 * 10) + flag3).ToString();
        }

        /// <summary>
        /// Produces only the nine permission characters, e.g. "rwxr-x---", without the type
        /// character the string constructor expects at index 0.
        /// </summary>
        public string ToUnixString()
        {
            char[] unixRight = new char[] { '-', '-', '-', '-', '-', '-', '-', '-', '-' };

            if (this.OwnerCanRead)
                unixRight[0] = 'r';
            if (this.OwnerCanWrite)
                unixRight[1] = 'w';
            if (this.OwnerCanExec)
                unixRight[2] = 'x';

            if (this.GroupCanRead)
                unixRight[3] = 'r';
            if (this.GroupCanWrite)
                unixRight[4] = 'w';
            if (this.GroupCanExec)
                unixRight[5] = 'x';

            if (this.AllCanRead)
                unixRight[6] = 'r';
            if (this.AllCanWrite)
                unixRight[7] = 'w';
            if (this.AllCanExec)
                unixRight[8] = 'x';

            return new string(unixRight);
        }

        #endregion
    }
}
