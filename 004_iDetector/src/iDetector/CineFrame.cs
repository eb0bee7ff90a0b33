/*
 * Holds a saved-frame count against a preset total and publishes it as a "count/total" string with
 * change notification.
 */
using System.ComponentModel;

namespace iDetector
{
	internal class CineFrame : INotifyPropertyChanged
	{
		private int TotalSaveCount;

		private string _saveImageProgress;

		private int _frameCount;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Set this first, because FrameCount reads the total only at the moment it is assigned.
		/// </summary>
		public void SetSaveNumber(int totalCount)
		{
			this.TotalSaveCount = totalCount;
		}

		public string SaveImageProgress
		{
			get
			{
				return this._saveImageProgress;
			}
			set
			{
				this._saveImageProgress = value;
				PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
				if (propertyChanged != null)
				{
					propertyChanged(this, new PropertyChangedEventArgs("SaveImageProgress"));
				}
			}
		}

		public int FrameCount
		{
			get
			{
				return this._frameCount;
			}
			set
			{
				this._frameCount = value;
				// For example, 3 of 10 gives "3/10"; only SaveImageProgress raises a notification.
				this.SaveImageProgress = string.Format("{0}/{1}", value, this.TotalSaveCount);
			}
		}

		public bool EnableUpdate { get; set; }
	}
}
