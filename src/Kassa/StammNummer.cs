/*
 * Holds one master record that carries an index, an enabled flag and a number, plus an optional
 * display name, and implements the IStamm CSV round trip once for every subclass. A subclass
 * supplies its section, its largest number, a factory and, for named rows, the default-name
 * prefix. When that prefix is not null, the Name column appears in CsvHead, toCSV, Default and
 * fromCSV. Records order by Index alone, and fromCSV reads fields in the order Index, Enable,
 * Value, Name, counted from off.
 */
namespace Kassa
{
    using System;


    #region Nummer
    /// <summary>
    /// A master record that is only numbered (Index;Enable;Value), or numbered and named
    /// (Index;Enable;Value;Name). The sections Display, Drucker, Schank, Schloss, Beilage and
    /// Schedule are of this kind; each class gives its section, its largest number and, for named
    /// records, the text of the default name.
    /// </summary>
    public abstract class StammNummer : IStamm, IComparable
    {
        #region Daten
        /// <summary>
        /// Header for unnamed records; CsvHead chooses between this header and the named one.
        /// </summary>
        public const string strCsvHeadNummer = "Index;Enable;Value";
        public const string strCsvHeadName = "Index;Enable;Value;Name";

        private bool _Enable;
        private int _Value;
        private int _Index;
        /// <summary>
        /// Backs Display; it stays null for unnamed records after Default.
        /// </summary>
        private string strDisplay;

        /// <summary>
        /// Section of the record kind.
        /// </summary>
        protected abstract string strSektion { get; }

        /// <summary>
        /// Start of the default name ("Beilage 3"); null for records without a Name column.
        /// </summary>
        protected virtual string strNameVorgabe
        {
            // A non-null override adds the Name column, and Default then sets the display to the
            // prefix, a space and Value.
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Creates a record of the concrete subclass, defaulted for the given index.
        /// </summary>
        public abstract IStamm neu(int _Index);

        /// <summary>
        /// Largest number of the kind; neither Default nor fromCSV checks an index against it.
        /// </summary>
        public abstract int Max { get; }

        /// <summary>
        /// Compares Index only; Value, Enable and Display play no part in the order.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }

        public bool Exist { get; set; }

        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                _Enable = value;
            }
        }

        public int Min
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes through this property are ignored; Index changes only through Default, fromCSV
        /// and Copy.
        /// </summary>
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
            }
        }

        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        /// <summary>
        /// A record belongs to a section only for the local filter; every other filter gets null.
        /// </summary>
        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local) return strSektion;
            else return null;
        }

        public bool bLayout
        {
            get
            {
                return false;
            }
        }

        public bool bLocalFile
        {
            get
            {
                return false;
            }
        }

        public string CsvHead
        {
            get
            {
                return strNameVorgabe == null ? strCsvHeadNummer : strCsvHeadName;
            }
        }

        public string CsvHeadKurz
        {
            get
            {
                return CsvHead;
            }
        }

        public string CsvFlagHead
        {
            get
            {
                return "";
            }
        }

        public string toCSVKurz()
        {
            return toCSV();
        }

        /// <summary>
        /// A negative index becomes 0. Example: Default(2) with the prefix "Beilage" gives Index 2,
        /// Value 3, Display "Beilage 3", enabled and existing.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            _Enable = true;
            _Index = i;
            _Value = i + 1;
            strDisplay = strNameVorgabe == null ? null : strNameVorgabe + " " + _Value;
            Exist = true;
        }

        public string toCSV()
        {
            string s = string.Format
                ("{0};{1};{2}",
                _Index,
                _Enable,
                _Value);
            // Named records append the display, as in "2;True;3;Beilage 3"; unnamed ones end after
            // Value.
            return strNameVorgabe == null ? s : s + ";" + strDisplay;
        }

        public void fromCSV(string[] str, int off, int[] ind)
        {
            // A null ind means the row follows CsvHead exactly, and the element is reset to
            // defaults for the index read from it.
            bool bDefault = (ind == null);
            if (ind == null)
            {
                // The map is built on every such call, because a static cache in this abstract
                // class would be shared by all subclasses, and their headers differ.
                CSV.CSV_offsets(CsvHead, CsvHead, out ind);
            }

            // ind maps each field position, counted from off, to a column of str. A negative entry
            // means the column is absent, and a row shorter than the mapped column leaves the
            // field unchanged.
            int i = 0;
            // Without an Index column the index comes from Value minus 1.
            if (ind[off] >= 0)
            {
                //Index
                if (str.Length > ind[off])
                {
                    i = helper.Ziff(str[ind[off]], 0);
                    _Index = i;
                }
            }
            else if (ind[off + 2] >= 0)
            {
                //Wert
                if (str.Length > ind[off + 2]) i = helper.Ziff(str[ind[off + 2]], 0);
                // A Value of 0 or one that does not parse leaves i at 0 and _Index untouched;
                // Value 3 gives index 2.
                if (i > 0)
                {
                    i -= 1;
                    _Index = i;
                }
            }

            off++;
            // The reset runs only after the index is known, so Default receives it and the later
            // columns overwrite its values. With a map from the caller, fields without a column
            // keep their previous values.
            if (bDefault) Default(i);
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            }

            off++;
            //Value
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Value = CSV.Int(str[ind[off]], _Value);
            }
            off++;
            //Name
            if (strNameVorgabe != null && ind.Length > off && (ind[off] >= 0) && (str.Length > ind[off]))
            {
                // Only named records read a Name column, and the ind.Length check allows maps that
                // end after Value. Names longer than 50 characters are cut to 50.
                strDisplay = helper.Str(str[ind[off]]);
                if (strDisplay.Length > 50)
                {
                    strDisplay = strDisplay.Substring(0, 50);
                }
            }

            Exist = true;
        }

        /// <summary>
        /// The source is taken through an as-cast, so it has to be a StammNummer.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammNummer s = o as StammNummer;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
            strDisplay = s.strDisplay;
        }

        #endregion //Daten

        #region Display

        public string Display
        {
            get
            {
                return strDisplay;
            }
            set
            {
                strDisplay = value;
            }
        }

        #endregion // Display

        /// <summary>
        /// Default runs here, before the subclass constructor body. The strNameVorgabe overrides
        /// shown return constants, so the subclass default name already applies at this point.
        /// </summary>
        protected StammNummer(int s)
        {
            Default(s);
        }
    }

    #endregion //Nummer
}
