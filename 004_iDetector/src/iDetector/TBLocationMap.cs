/*
 * Maps a row of the tb_location_map table to an object holding an integer key, an eight-character
 * value, and two child collections of server and user rows that refer back to it through
 * FkNLocationKey. The two scalar setters raise a changing notification before storing a new value
 * and a changed notification after, and only when the value actually differs. The constructor
 * builds both collections with attach and detach callbacks, so adding or removing a child sets or
 * clears that child's TBLocationMap reference and raises the changing notification on this object.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;
using DbLinq.Data.Linq;


namespace iDetector
{
	[Table(Name="macdispatch_schema.tb_location_map")]
	public class TBLocationMap : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private int _pkNlOcationKey;
		private string _slOcationValue;
		private DbLinq.Data.Linq.EntitySet<TBServerInfo> _tbsErverInfo;
		private DbLinq.Data.Linq.EntitySet<TBUserInfo> _tbuSerInfo;
		/// <summary>
		/// One shared instance with an empty property name is reused for every changing event, so
		/// handlers cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		public TBLocationMap()
		{
			// Because the sets are created here, both association properties are non-null on a new
			// object unless a setter later replaces them.
			this._tbsErverInfo = new DbLinq.Data.Linq.EntitySet<TBServerInfo>(new Action<TBServerInfo>(this.TBServerInfo_Attach), new Action<TBServerInfo>(this.TBServerInfo_Detach));
			this._tbuSerInfo = new DbLinq.Data.Linq.EntitySet<TBUserInfo>(new Action<TBUserInfo>(this.TBUserInfo_Attach), new Action<TBUserInfo>(this.TBUserInfo_Detach));
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pkNlOcationKey", Name="pk_nLocation_key", DbType="int", IsPrimaryKey=true, AutoSync=AutoSync.Never, CanBeNull=false)]
		public int PkNLocationKey
		{
			get
			{
				return this._pkNlOcationKey;
			}
			set
			{
				// Assigning the same value again raises neither notification, and string values
				// are compared by content.
				if ((this._pkNlOcationKey != value))
				{
					this.SendPropertyChanging();
					this._pkNlOcationKey = value;
					this.SendPropertyChanged("PkNLocationKey");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_slOcationValue", Name="sLocation_value", DbType="char(8)", AutoSync=AutoSync.Never, CanBeNull=false)]
		public string SLocationValue
		{
			get
			{
				return this._slOcationValue;
			}
			set
			{
				if ((this._slOcationValue != value))
				{
					this.SendPropertyChanging();
					this._slOcationValue = value;
					this.SendPropertyChanged("SLocationValue");
				}
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_tbsErverInfo", OtherKey="FkNLocationKey", ThisKey="PkNLocationKey", Name="tb_server_info_ibfk_1")]
		public DbLinq.Data.Linq.EntitySet<TBServerInfo> TBServerInfo
		{
			get
			{
				return this._tbsErverInfo;
			}
			// Swapping the whole set raises no notifications and does not update the
			// back-references of any children.
			set
			{
				this._tbsErverInfo = value;
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_tbuSerInfo", OtherKey="FkNLocationKey", ThisKey="PkNLocationKey", Name="tb_user_info_ibfk_1")]
		public DbLinq.Data.Linq.EntitySet<TBUserInfo> TBUserInfo
		{
			get
			{
				return this._tbuSerInfo;
			}
			set
			{
				this._tbuSerInfo = value;
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		protected virtual void SendPropertyChanging()
		{
			// With no subscribers the event field is null, so the check avoids invoking a null
			// delegate.
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		private void TBServerInfo_Attach(TBServerInfo entity)
		{
			// The notification is raised on this parent, even though only the child's reference is
			// written.
			this.SendPropertyChanging();
			entity.TBLocationMap = this;
		}
		
		private void TBServerInfo_Detach(TBServerInfo entity)
		{
			this.SendPropertyChanging();
			// Detaching leaves the child with no location until another parent attaches it.
			entity.TBLocationMap = null;
		}
		
		private void TBUserInfo_Attach(TBUserInfo entity)
		{
			this.SendPropertyChanging();
			entity.TBLocationMap = this;
		}
		
		private void TBUserInfo_Detach(TBUserInfo entity)
		{
			this.SendPropertyChanging();
			entity.TBLocationMap = null;
		}
	}
}
