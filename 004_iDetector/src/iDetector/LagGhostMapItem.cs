/*
 * Holds one lag-and-ghost calibration sample keyed by PGA, Binning and TimeGap, and converts it to
 * and from a fixed 84-byte block of 21 four-byte values. ToArray writes the values in a set order
 * and Load reads them back in that same order, so the two must change together, and GetArrayLength
 * must match their total. Each field is wrapped by a property that raises a change notification
 * through the NotifyObject base when set. Load and the copy constructor behind Clone write fields
 * directly and raise none. Equality compares only the three key values, and Update copies every
 * value except those keys.
 */
namespace iDetector
{
    using System;
    using System.Collections.Generic;


    // each item contains one calibration set sample
    // this item is a ram structure, not a direct db map
    // make sure order is fixed
    public class LagGhostMapItem : NotifyObject
    {
        /// <summary>
        /// 21 = 3 key ints, plus EnableLag and eight lag floats, plus EnableGhost and eight ghost
        /// floats; each int and float takes 4 bytes, giving 84 bytes.
        /// </summary>
        private static readonly int ItemsNumber = 21; // 4bytes each
                                                      // NOTE!!!
                                                      // use same sequent with database


        private int _PGA;

        private int _Binning;

        private int _TimeGap;


        /// <summary>
        /// Kept as an int 1 or 0 rather than a bool so it fills 4 bytes in the block like every
        /// other value; the EnableLag property maps it to bool.
        /// </summary>
        private int _EnableLag;
        /// <summary>
        /// The declaration order here differs from the byte order: ToArray and Load place A1, A2,
        /// B1, B2, then C1, C2, D1, D2.
        /// </summary>
        private float _LagA1;
        private float _LagB1;
        private float _LagA2;
        private float _LagB2;
        private float _LagC1;
        private float _LagC2;
        private float _LagD1;
        private float _LagD2;


        /// <summary>
        /// Uses the same 4-byte int flag scheme as _EnableLag; the ghost floats below are
        /// serialized in the order they are declared.
        /// </summary>
        private int _EnableGhost;
        private float _GhostM1;
        private float _GhostN1;
        private float _GhostM2;
        private float _GhostN2;
        private float _GhostP1;
        private float _GhostQ1;
        private float _GhostP2;
        private float _GhostQ2;

        public LagGhostMapItem()
        {

        }

        /// <summary>
        /// Copies all 21 fields, key values included, straight into the new object without going
        /// through the properties, so no change notifications fire while a clone is built.
        /// </summary>
        private LagGhostMapItem(LagGhostMapItem other)
        {
            this._PGA = other._PGA;
            this._Binning = other._Binning;
            this._TimeGap = other._TimeGap;

            this._EnableLag = other._EnableLag;
            this._LagA1 = other._LagA1;
            this._LagB1 = other._LagB1;
            this._LagA2 = other._LagA2;
            this._LagB2 = other._LagB2;
            this._LagC1 = other._LagC1;
            this._LagC2 = other._LagC2;
            this._LagD1 = other._LagD1;
            this._LagD2 = other._LagD2;

            this._EnableGhost = other._EnableGhost;
            this._GhostM1 = other._GhostM1;
            this._GhostN1 = other._GhostN1;
            this._GhostM2 = other._GhostM2;
            this._GhostN2 = other._GhostN2;
            this._GhostP1 = other._GhostP1;
            this._GhostQ1 = other._GhostQ1;
            this._GhostP2 = other._GhostP2;
            this._GhostQ2 = other._GhostQ2;
        }

        /// <summary>
        /// Serializes all 21 values into one 84-byte array: BitConverter turns each into 4 bytes in
        /// the machine's byte order, the chunks are collected in a list, then copied end to end.
        /// </summary>
        public byte[] ToArray()
        {
            List<byte[]> copyList = new List<byte[]>();

            copyList.Add(BitConverter.GetBytes(this._PGA));
            copyList.Add(BitConverter.GetBytes(this._Binning));
            copyList.Add(BitConverter.GetBytes(this._TimeGap));
     
            // The lag block starts at offset 12 with its flag, and its coefficients begin at
            // offset 16; A2 comes before B1 here, matching the order Load reads.
            copyList.Add(BitConverter.GetBytes(this._EnableLag));
            copyList.Add(BitConverter.GetBytes(this._LagA1));
            copyList.Add(BitConverter.GetBytes(this._LagA2));
            copyList.Add(BitConverter.GetBytes(this._LagB1));
            copyList.Add(BitConverter.GetBytes(this._LagB2));
            copyList.Add(BitConverter.GetBytes(this._LagC1));
            copyList.Add(BitConverter.GetBytes(this._LagC2));
            copyList.Add(BitConverter.GetBytes(this._LagD1));
            copyList.Add(BitConverter.GetBytes(this._LagD2));
  
            // The ghost block starts at offset 48, after 12 values of 4 bytes, with its flag
            // first.
            copyList.Add(BitConverter.GetBytes(this._EnableGhost));
            copyList.Add(BitConverter.GetBytes(this._GhostM1));
            copyList.Add(BitConverter.GetBytes(this._GhostN1));
            copyList.Add(BitConverter.GetBytes(this._GhostM2));
            copyList.Add(BitConverter.GetBytes(this._GhostN2));
            copyList.Add(BitConverter.GetBytes(this._GhostP1));
            copyList.Add(BitConverter.GetBytes(this._GhostQ1));
            copyList.Add(BitConverter.GetBytes(this._GhostP2));
            copyList.Add(BitConverter.GetBytes(this._GhostQ2));

            // The size relies on every GetBytes result being 4 bytes, so 21 entries give 84 bytes;
            // a value of another width would not fit this count.
            Byte[] buffer = new Byte[copyList.Count * 4];
            int destI = 0;
            foreach (Byte[] bytes in copyList)
            {
                // destI advances by each chunk's length, so the values land back to back at
                // offsets 0, 4, 8 and so on up to 80.
                Array.Copy(bytes, 0, buffer, destI, bytes.Length);
                destI += bytes.Length;
            }

            return buffer;
        }

        /// <summary>
        /// Gives the size in bytes of one serialized item, 21 × 4 = 84, which callers can use to
        /// size or split buffers for ToArray and Load.
        /// </summary>
        public static int GetArrayLength()
        {
            return ItemsNumber * 4;
        }

        /// <summary>
        /// Restores all 21 values from offset 0 of buffer, in exactly the order ToArray writes
        /// them, so Load(item.ToArray()) reproduces the item. The buffer needs at least 84 bytes; a
        /// shorter one makes BitConverter throw partway through, leaving the earlier fields already
        /// overwritten. Fields are set directly, so no change notifications are raised.
        /// </summary>
        public void Load(byte[] buffer)
        {
            int srcI = 0;

            this._PGA = BitConverter.ToInt32(buffer, srcI);
            srcI += 4;
            this._Binning = BitConverter.ToInt32(buffer, srcI);
            srcI += 4;
            this._TimeGap = BitConverter.ToInt32(buffer, srcI);
            srcI += 4;
            // Flags are read as raw ints; any value other than 1, such as 2, then reads back as
            // false through EnableLag.
            this._EnableLag = BitConverter.ToInt32(buffer, srcI);
            srcI += 4;
            this._LagA1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagA2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagB1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagB2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagC1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagC2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagD1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._LagD2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._EnableGhost = BitConverter.ToInt32(buffer, srcI);
            srcI += 4;
            this._GhostM1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._GhostN1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._GhostM2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._GhostN2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._GhostP1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._GhostQ1 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            this._GhostP2 = BitConverter.ToSingle(buffer, srcI);
            srcI += 4;
            // This is the last read, at offset 80 and ending at byte 84; srcI is not advanced
            // because nothing follows.
            this._GhostQ2 = BitConverter.ToSingle(buffer, srcI);
        }

        /// <summary>
        /// Copies the lag and ghost settings from other through the properties, raising a change
        /// notification for each, but leaves PGA, Binning and TimeGap untouched so this item keeps
        /// its own key. A null other is ignored.
        /// </summary>
        public void Update(LagGhostMapItem other)
        {
            if (null == other)
            {
                return;
            }
            // Flags pass through the bool properties, so a stored flag of 2 on other arrives here
            // as 0.
            this.EnableLag = other.EnableLag;
            this.LagA1 = other.LagA1;
            this.LagB1 = other.LagB1;
            this.LagA2 = other.LagA2;
            this.LagB2 = other.LagB2;
            this.LagC1 = other.LagC1;
            this.LagC2 = other.LagC2;
            this.LagD1 = other.LagD1;
            this.LagD2 = other.LagD2;
            this.EnableGhost = other.EnableGhost;
            this.GhostM1 = other.GhostM1;
            this.GhostN1 = other.GhostN1;
            this.GhostM2 = other.GhostM2;
            this.GhostN2 = other.GhostN2;
            this.GhostP1 = other.GhostP1;
            this.GhostQ1 = other.GhostQ1;
            this.GhostP2 = other.GhostP2;
            this.GhostQ2 = other.GhostQ2;
        }

        /// <summary>
        /// Returns a separate copy holding all 21 values, key included, built by the private copy
        /// constructor.
        /// </summary>
        public LagGhostMapItem Clone()
        {
            return new LagGhostMapItem(this);
        }

        /// <summary>
        /// Treats two items as equal when PGA, Binning and TimeGap match, ignoring every lag and
        /// ghost value; two nulls are equal, and null against an item is not.
        /// </summary>
        public static bool operator ==(LagGhostMapItem lhs, LagGhostMapItem rhs)
        {
            // The cast to Object makes this a reference comparison; comparing the typed values
            // with == would call this operator again and recurse without end.
            if (((Object)lhs) == null)
            {
                return (null == ((Object)rhs));
            }

            if (((Object)rhs) == null)
            {
                return false;
            }

            if (lhs.PGA == rhs.PGA && lhs.Binning == rhs.Binning
                && lhs.TimeGap == rhs.TimeGap)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators always agree.
        /// </summary>
        public static bool operator !=(LagGhostMapItem lhs, LagGhostMapItem rhs)
        {
            return (!(lhs == rhs));
        }

        /// <summary>
        /// This is a key value: setting it changes what == matches on, while Update never copies
        /// it.
        /// </summary>
        public int PGA
        {
            get { return this._PGA; }
            set
            {
                this._PGA = value;
                base.NotifyPropertyChanged("PGA");
            }
        }

        public int Binning
        {
            get { return this._Binning; }
            set
            {
                this._Binning = value;
                base.NotifyPropertyChanged("Binning");
            }
        }

        public int TimeGap
        {
            get { return this._TimeGap; }
            set
            {
                this._TimeGap = value;
                base.NotifyPropertyChanged("TimeGap");
            }
        }
  
        public bool EnableLag
        {
            // Only a stored 1 counts as enabled; the setter writes only 1 or 0, but Load can store
            // any int.
            get { return (1 == this._EnableLag); }
            set
            {
                this._EnableLag = value ? 1 : 0;
                base.NotifyPropertyChanged("EnableLag");
            }
        }

        /// <summary>
        /// Each float property stores its value and raises a notification named after itself; the
        /// properties follow declaration order, not byte order.
        /// </summary>
        public float LagA1
        {
            get { return this._LagA1; }
            set
            {
                this._LagA1 = value;
                base.NotifyPropertyChanged("LagA1");
            }
        }

        public float LagB1
        {
            get { return this._LagB1; }
            set
            {
                this._LagB1 = value;
                base.NotifyPropertyChanged("LagB1");
            }
        }

        public float LagA2
        {
            get { return this._LagA2; }
            set
            {
                this._LagA2 = value;
                base.NotifyPropertyChanged("LagA2");
            }
        }

        public float LagB2
        {
            get { return this._LagB2; }
            set
            {
                this._LagB2 = value;
                base.NotifyPropertyChanged("LagB2");
            }
        }

        public float LagC1
        {
            get { return this._LagC1; }
            set
            {
                this._LagC1 = value;
                base.NotifyPropertyChanged("LagC1");
            }
        }

        public float LagC2
        {
            get { return this._LagC2; }
            set
            {
                this._LagC2 = value;
                base.NotifyPropertyChanged("LagC2");
            }
        }

        public float LagD1
        {
            get { return this._LagD1; }
            set
            {
                this._LagD1 = value;
                base.NotifyPropertyChanged("LagD1");
            }
        }

        public float LagD2
        {
            get { return this._LagD2; }
            set
            {
                this._LagD2 = value;
                base.NotifyPropertyChanged("LagD2");
            }
        }

        /// <summary>
        /// Uses the same 1-or-0 int mapping as EnableLag, so only a stored 1 reads as true.
        /// </summary>
        public bool EnableGhost
        {
            get { return (1 == this._EnableGhost); }
            set
            {
                this._EnableGhost = value ? 1 : 0;
                base.NotifyPropertyChanged("EnableGhost");
            }
        }

        public float GhostM1
        {
            get { return this._GhostM1; }
            set
            {
                this._GhostM1 = value;
                base.NotifyPropertyChanged("GhostM1");
            }
        }

        public float GhostN1
        {
            get { return this._GhostN1; }
            set
            {
                this._GhostN1 = value;
                base.NotifyPropertyChanged("GhostN1");
            }
        }

        public float GhostM2
        {
            get { return this._GhostM2; }
            set
            {
                this._GhostM2 = value;
                base.NotifyPropertyChanged("GhostM2");
            }
        }

        public float GhostN2
        {
            get { return this._GhostN2; }
            set
            {
                this._GhostN2 = value;
                base.NotifyPropertyChanged("GhostN2");
            }
        }

        public float GhostP1
        {
            get { return this._GhostP1; }
            set
            {
                this._GhostP1 = value;
                base.NotifyPropertyChanged("GhostP1");
            }
        }

        public float GhostQ1
        {
            get { return this._GhostQ1; }
            set
            {
                this._GhostQ1 = value;
                base.NotifyPropertyChanged("GhostQ1");
            }
        }

        public float GhostP2
        {
            get { return this._GhostP2; }
            set
            {
                this._GhostP2 = value;
                base.NotifyPropertyChanged("GhostP2");
            }
        }

        /// <summary>
        /// Holds the last value in the byte block, stored at offset 80.
        /// </summary>
        public float GhostQ2
        {
            get { return this._GhostQ2; }
            set
            {
                this._GhostQ2 = value;
                base.NotifyPropertyChanged("GhostQ2");
            }
        }
    }
}
