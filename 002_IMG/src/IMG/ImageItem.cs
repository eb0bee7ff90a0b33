/*
 * Builds one 100x100 thumbnail tile for the image list: a 92x92 picture plus a marker chosen by
 * item type. The frame/linear constructor adds a green frame-number label for frame items or a
 * long-image icon for linear items. The path constructor is for cine items; it keeps the path and
 * adds a cine icon. The marker is added to Children after the picture, so it is drawn on top of
 * it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace IMG
{
    public class ImageItem : Canvas
    {
         private Image mImage;
        private Image mLogIcon;
        private Label mFrameNoLabel;
        /// <summary>
        /// Only the cine constructor sets this; the other constructor leaves it null.
        /// </summary>
        public string CineFilePath;
        public MapFile.Enum_ItemType ItemType;
        
        public ImageItem(MapFile.Enum_ItemType itemType, int frameNo)
        {
            ItemType = itemType;

            Width = 100;
            Height = 100;
            mImage = new Image
            {
                Width = 92,
                Height = 92,
                Margin = new Thickness
                {
                    Left = 0,
                    Top = 1,
                    Right = 0,
                    Bottom = 1
                }
            };

            Children.Add(mImage);

            // An item type other than frame or linear gets neither a label nor an icon here, only
            // the picture.
            if(MapFile.Enum_ItemType.FrameImage == itemType)
            {
                mFrameNoLabel = new Label
                {
                    Width = 50,
                    Height = 25,
                    FontSize = 13,
                    Foreground = new SolidColorBrush(Colors.GreenYellow),
                };

                mFrameNoLabel.Content = frameNo.ToString();


                Children.Add(mFrameNoLabel);
            }
            else if (MapFile.Enum_ItemType.LinearImage == itemType)
            {
                mLogIcon = new Image()
                {
                    Width = 20,
                    Height = 20
                };
                mLogIcon.Source = new BitmapImage(new Uri("/Images/longimage.png", UriKind.Relative));
                Children.Add(mLogIcon);
            }

            
        }

        public ImageItem(MapFile.Enum_ItemType itemType,string path)
        {
            this.CineFilePath = path;
            ItemType = itemType;

            Width = 100;
            Height = 100;
            mImage = new Image
            {
                Width = 92,
                Height = 92,
                Margin = new Thickness
                {
                    Left = 0,
                    Top = 1,
                    Right = 0,
                    Bottom = 1
                }
            };

            Children.Add(mImage);

            mLogIcon = new Image()
            {
                Width = 20,
                Height = 20
            };
            mLogIcon.Source = new BitmapImage(new Uri("/Images/cine.png", UriKind.Relative));
            Children.Add(mLogIcon);
        }



        /// <summary>
        /// Reads and writes the inner picture directly, so setting it replaces the thumbnail shown
        /// in the tile.
        /// </summary>
        public ImageSource Source
        {
            get
            {
                return mImage.Source;

            }
            set
            {
                mImage.Source = value;
            }
        }

        /// <summary>
        /// Reads and writes the frame-number label. Only the first constructor creates that label,
        /// and only for frame items.
        /// </summary>
        public string No
        {
            get
            {
                return mFrameNoLabel.Content.ToString();
            }
            set
            {
                mFrameNoLabel.Content = value;
            }
        }
    }
}
