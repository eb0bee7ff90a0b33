/*
 * Maps one row of macdispatch_schema.tb_user_info for DbLinq. It raises PropertyChanging before,
 * and PropertyChanged after, each actual column change. Besides the scalar columns it carries
 * three associations: a collection of TBOperatorRecord rows keyed by PKNUserID, and single
 * references to a TBPowerUser and a TBLocationMap. The single-reference setters detach this user
 * from the old parent's TBUserInfo collection, attach it to the new one and copy the parent's key
 * into the matching foreign-key field. The collection is built with callbacks that point each
 * added record back at this user and clear that link when the record is removed.
 */
using DbLinq.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using System;
using System.ComponentModel;

namespace iDetector
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="macdispatch_schema.tb_user_info")]
	public class TBUserInfo : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance is reused for every PropertyChanging event. It has an empty property
        /// name, so handlers are not told which property is changing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");
		
		private int _fkNlOcationKey;
		
		private int _fkNpOwerID;
		
		/// <summary>
		/// Nullable, and mapped without CanBeNull=false, so a null value here stands for a null
		/// column.
		/// </summary>
		private System.Nullable<long> _lcUrPcmac;
		
		/// <summary>
		/// sbyte holds -128 to 127, and null is also allowed, since the mapping does not forbid it.
		/// </summary>
		private System.Nullable<sbyte> _nisOnLine;
		
		/// <summary>
		/// byte matches the unsigned tinyint column, so user keys run from 0 to 255.
		/// </summary>
		private byte _pknuSerID;
		
		private string _sdEpartment;
		
		private string _snAme;
		
		private string _spWd;
		
		private string _suSerName;
		
		private System.Nullable<long> _timestamp;
		
		/// <summary>
		/// Created in the constructor with TBOperatorRecord_Attach and TBOperatorRecord_Detach, so
		/// adding a record to this set or removing one runs those methods.
		/// </summary>
		private EntitySet<TBOperatorRecord> _tboPeratorRecord;
		
		private EntityRef<TBPowerUser> _tbpOwerUser;
		
		private EntityRef<TBLocationMap> _tblOcationMap;

		public TBUserInfo()
		{
            // The callbacks are bound to this instance. That is why the set is built here, before
            // any record can be added.
            this._tboPeratorRecord = new EntitySet<TBOperatorRecord>(new Action<TBOperatorRecord>(this.TBOperatorRecord_Attach), new Action<TBOperatorRecord>(this.TBOperatorRecord_Detach));
            this._tbpOwerUser = new EntityRef<TBPowerUser>();
            this._tblOcationMap = new EntityRef<TBLocationMap>();
		}
		
        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void SendPropertyChanging()
        {
            // The local copy keeps a handler that unsubscribes between the null check and the call
            // from leaving a null delegate to invoke.
            var local = PropertyChanging;
            if (local != null)
            {
                local(this, emptyChangingEventArgs);
            }
        }
        protected virtual void SendPropertyChanged(String propertyName)
        {
            var local = PropertyChanged;
            if ((local != null))
            {
                local(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_timestamp", Name="timestamp", DbType="bigint(20)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public System.Nullable<long> Timestamp
		{
			get
			{
				return this._timestamp;
			}
			set
			{
				// Nullable comparison: null against null counts as equal and raises nothing, while
				// null against a number counts as a change.
				if ((this._timestamp != value))
				{
					this.SendPropertyChanging();
					this._timestamp = value;
					this.SendPropertyChanged("Timestamp");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fkNlOcationKey", Name="fk_nLocation_key", DbType="int", AutoSync=AutoSync.Never, CanBeNull=false)]
		public int FkNLocationKey
		{
			get
			{
				return this._fkNlOcationKey;
			}
			set
			{
				if ((this._fkNlOcationKey != value))
				{
					this.SendPropertyChanging();
					this._fkNlOcationKey = value;
					this.SendPropertyChanged("FkNLocationKey");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fkNpOwerID", Name="fk_npower_id", DbType="int", AutoSync=AutoSync.Never, CanBeNull=false)]
		public int FkNPowerID
		{
			get
			{
				return this._fkNpOwerID;
			}
			set
			{
				if ((this._fkNpOwerID != value))
				{
					// Changing this key alone leaves the TBPowerUser reference untouched.
					this.SendPropertyChanging();
					this._fkNpOwerID = value;
					this.SendPropertyChanged("FkNPowerID");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_lcUrPcmac", Name="lCurPCMAC", DbType="bigint(24)", AutoSync=AutoSync.Never)]
		public System.Nullable<long> LCurPcmac
		{
			get
			{
				return this._lcUrPcmac;
			}
			set
			{
				if ((this._lcUrPcmac != value))
				{
					this.SendPropertyChanging();
					this._lcUrPcmac = value;
					this.SendPropertyChanged("LCurPcmac");
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_nisOnLine", Name = "nisOnLine", DbType = "tinyint(2)", AutoSync = AutoSync.Never)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Nullable<sbyte> NisOnLine
        {
            get
            {
                return this._nisOnLine;
            }
            set
            {
                if ((this._nisOnLine != value))
                {
                    this.SendPropertyChanging();
                    this._nisOnLine = value;
                    this.SendPropertyChanged("NisOnLine");
                }
            }
        }
		
		/// <summary>
		/// Primary key, marked in the mapping as generated by the database.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pknuSerID", Name="pk_nuser_id", DbType="tinyint(3) unsigned", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		public byte PKNUserID
		{
			get
			{
				return this._pknuSerID;
			}
			set
			{
				if ((this._pknuSerID != value))
				{
					this.SendPropertyChanging();
					this._pknuSerID = value;
					this.SendPropertyChanged("PKNUserID");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_sdEpartment", Name="sdepartment", DbType="varchar(255)", AutoSync=AutoSync.Never)]
		public string SDepartment
		{
			get
			{
				return this._sdEpartment;
			}
			set
			{
				if ((this._sdEpartment != value))
				{
					this.SendPropertyChanging();
					this._sdEpartment = value;
					this.SendPropertyChanged("SDepartment");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_snAme", Name="sname", DbType="varchar(255)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public string SnAme
		{
			get
			{
				return this._snAme;
			}
			set
			{
				// String != compares contents, so an equal but separate string raises no events.
				if ((this._snAme != value))
				{
					this.SendPropertyChanging();
					this._snAme = value;
					this.SendPropertyChanged("SnAme");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_spWd", Name="spwd", DbType="varchar(255)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public string SpWD
		{
			get
			{
				return this._spWd;
			}
			set
			{
				if ((this._spWd != value))
				{
					this.SendPropertyChanging();
					this._spWd = value;
					this.SendPropertyChanged("SpWD");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_suSerName", Name="sUserName", DbType="varchar(255)", AutoSync=AutoSync.Never)]
		public string SUserName
		{
			get
			{
				return this._suSerName;
			}
			set
			{
				if ((this._suSerName != value))
				{
					this.SendPropertyChanging();
					this._suSerName = value;
					this.SendPropertyChanged("SUserName");
				}
			}
        }

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_tboPeratorRecord", OtherKey="FkNUserID", ThisKey="PKNUserID", Name="fk_userid")]
		public EntitySet<TBOperatorRecord> TBOperatorRecord
		{
			get
			{
				return this._tboPeratorRecord;
			}
			set
			{
				// Stores the given set as it is, with no change events.
				this._tboPeratorRecord = value;
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.Data.Linq.Mapping.AssociationAttribute(Storage="_tbpOwerUser", OtherKey="PKNPowerID", ThisKey="FkNPowerID", Name="fk_powerId", IsForeignKey=true)]
		public TBPowerUser TBPowerUser
		{
			get
			{
				return this._tbpOwerUser.Entity;
			}
			set
			{
                // Example: assigning a TBPowerUser whose PKNPowerID is 3 adds this user to its
                // TBUserInfo collection and sets _fkNpOwerID to 3. Assigning null removes this
                // user from the old one's collection and sets the key to 0.
                var previousValue = _tbpOwerUser.Entity;
                if ((previousValue != value))
				{
                    if ((previousValue != null))
					{
                        // Entity is cleared before Remove. A callback that sets this property to
                        // null then finds it already null and stops at the equality test.
                        _tbpOwerUser.Entity = null;
						previousValue.TBUserInfo.Remove(this);
					}
                    // Entity is set before Add, so a callback that assigns the same power user
                    // returns at the equality test.
                    _tbpOwerUser.Entity = value;
                    if ((value != null))
					{
                        value.TBUserInfo.Add(this);
                        // Written to the field directly, so FkNPowerID raises no change events on
                        // this path.
                        _fkNpOwerID = value.PKNPowerID;
					}
                    else
                    {
                        _fkNpOwerID = 0;
                    }
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_tblOcationMap", OtherKey="PkNLocationKey", ThisKey="FkNLocationKey", Name="tb_user_info_ibfk_1", IsForeignKey=true)]
		public TBLocationMap TBLocationMap
		{
			get
			{
				return this._tblOcationMap.Entity;
			}
			set
			{
                // Same steps as the TBPowerUser setter, applied to the location collection and
                // FkNLocationKey. A location with PkNLocationKey 5 leaves the key at 5, and null
                // leaves 0.
                var previousValue = _tblOcationMap.Entity;
                if ((previousValue != value))
				{
                    if ((previousValue != null))
					{
                        _tblOcationMap.Entity = null;
						previousValue.TBUserInfo.Remove(this);
					}
                    _tblOcationMap.Entity = value;
                    if ((value != null))
					{
                        value.TBUserInfo.Add(this);
                        _fkNlOcationKey = value.PkNLocationKey;
					}
                    else
                    {
                        _fkNlOcationKey = 0;
                    }
				}
			}
		}

		/// <summary>
		/// Run by the TBOperatorRecord set when a record is added. PropertyChanging fires on this
		/// user first, then the record's TBUserInfo is pointed at this user.
		/// </summary>
		private void TBOperatorRecord_Attach(TBOperatorRecord entity)
		{
			this.SendPropertyChanging();
			entity.TBUserInfo = this;
		}
		
		/// <summary>
		/// Run when a record leaves the set. It raises PropertyChanging on this user, then clears
		/// the record's TBUserInfo reference.
		/// </summary>
		private void TBOperatorRecord_Detach(TBOperatorRecord entity)
		{
			this.SendPropertyChanging();
			entity.TBUserInfo = null;
		}
	}
}
