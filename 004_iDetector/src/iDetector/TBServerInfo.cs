/*
 * Maps one row of the macdispatch_schema.tb_server_info table to an object that DbLinq can read
 * and track, with change notification on each mapped column. A column setter acts only when the
 * new value differs from the stored one. It raises PropertyChanging, stores the value, then raises
 * PropertyChanged with the property's name. The TBLocationMap association keeps both sides in
 * step: it takes this object out of the old location's TBServerInfo collection, adds it to the new
 * one's, and copies the location key into the foreign-key field.
 */
using DbLinq.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using System;
using System.ComponentModel;

namespace iDetector
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="macdispatch_schema.tb_server_info")]
	public class TBServerInfo : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance is reused for every PropertyChanging event, so a change allocates
		/// nothing here. It carries an empty property name, so handlers cannot tell which property
		/// is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs("");
		
		private int _fkNlOcationKey;
		
		private long _nmaCdIspatching;
		
		private long _nmaCmAX;
		
		private long _nmaCmiN;
		
		private int _pkssErverID;
		
		private string _sserverMac;
		
		/// <summary>
		/// Holds the related location. The constructor gives it an empty reference, so Entity
		/// starts as null until the setter or DbLinq fills it.
		/// </summary>
		private EntityRef<TBLocationMap> _tblOcationMap;

        public TBServerInfo()
		{
            _tblOcationMap = new EntityRef<TBLocationMap>();
		}

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void SendPropertyChanging()
        {
            // Copying the delegate to a local first means a handler that unsubscribes on another
            // thread, between the null check and the call, cannot leave a null delegate to invoke.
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
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_fkNlOcationKey", Name="fk_nlocation_key", DbType="int", AutoSync=AutoSync.Never, CanBeNull=false)]
		public int FkNLocationKey
		{
			get
			{
				return this._fkNlOcationKey;
			}
			set
			{
				// An equal value returns early, so reassigning the same key raises no events.
				// Setting this key alone leaves the TBLocationMap reference as it was.
				if ((this._fkNlOcationKey != value))
				{
					this.SendPropertyChanging();
					this._fkNlOcationKey = value;
					this.SendPropertyChanged("FkNLocationKey");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nmaCdIspatching", Name="nmac_dispatching", DbType="bigint(24)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public long NmaCDispatching
		{
			get
			{
				return this._nmaCdIspatching;
			}
			set
			{
				if ((this._nmaCdIspatching != value))
				{
					this.SendPropertyChanging();
					this._nmaCdIspatching = value;
					this.SendPropertyChanged("NmaCDispatching");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nmaCmAX", Name="nmac_max", DbType="bigint(24)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public long NmaCMaX
		{
			get
			{
				return this._nmaCmAX;
			}
			set
			{
				if ((this._nmaCmAX != value))
				{
					this.SendPropertyChanging();
					this._nmaCmAX = value;
					this.SendPropertyChanged("NmaCMaX");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_nmaCmiN", Name="nmac_min", DbType="bigint(24)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public long NmaCMIn
		{
			get
			{
				return this._nmaCmiN;
			}
			set
			{
				if ((this._nmaCmiN != value))
				{
					this.SendPropertyChanging();
					this._nmaCmiN = value;
					this.SendPropertyChanged("NmaCMIn");
				}
			}
		}
		
		/// <summary>
		/// Primary key, marked in the mapping as generated by the database.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pkssErverID", Name="pk_sserver_id", DbType="int", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		public int PKSServerID
		{
			get
			{
				return this._pkssErverID;
			}
			set
			{
				if ((this._pkssErverID != value))
				{
					this.SendPropertyChanging();
					this._pkssErverID = value;
					this.SendPropertyChanged("PKSServerID");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_sserverMac", Name="sserver_Mac", DbType="char(24)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public string SserverMac
		{
			get
			{
				return this._sserverMac;
			}
			set
			{
				// String != compares contents, so assigning an equal but separate string raises no
				// events.
				if ((this._sserverMac != value))
				{
					this.SendPropertyChanging();
					this._sserverMac = value;
					this.SendPropertyChanged("SserverMac");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_tblOcationMap", OtherKey="PkNLocationKey", ThisKey="FkNLocationKey", Name="tb_server_info_ibfk_1", IsForeignKey=true)]
		public TBLocationMap TBLocationMap
		{
			get
			{
				return this._tblOcationMap.Entity;
			}
			set
			{
                // Example: moving this server from location A to location B, whose PkNLocationKey
                // is 7, removes it from A's TBServerInfo, adds it to B's and sets _fkNlOcationKey
                // to 7. Assigning null sets the key to 0.
                var previousValue = _tblOcationMap.Entity;
                if ((previousValue != value))
				{
                    if ((previousValue != null))
					{
                        // Entity is cleared before Remove. If Remove calls back into this setter
                        // with null, the previousValue != value test then finds both null and the
                        // call ends instead of recursing.
                        _tblOcationMap.Entity = null;
						previousValue.TBServerInfo.Remove(this);
					}
                    // Entity is set before Add for the same reason: a callback that assigns this
                    // same location stops at the equality test.
                    _tblOcationMap.Entity = value;
                    if ((value != null))
					{
                        value.TBServerInfo.Add(this);
                        // The backing field is written directly, so no change events are raised
                        // for FkNLocationKey on this path.
                        _fkNlOcationKey = value.PkNLocationKey;
					}
                    else
                    {
                        _fkNlOcationKey = 0;
                    }
				}
			}
		}
	}
}
