// Stands in for the Support V4 NotificationCompat builder and styles.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Version-independent notification building.
    /// </summary>
    public class NotificationCompat : Java.Lang.Object
    {
        /// <summary>Priority of notifications that should interrupt the user.</summary>
        public const int PriorityHigh = 1;

        /// <summary>
        /// Collects a notification's content and builds it.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Starts a notification for <paramref name="channelId"/>.
            /// </summary>
            public Builder(Context context, string channelId)
            {
                Context = context;
                ChannelId = channelId;
            }

            internal Context Context { get; }

            internal string ChannelId { get; }

            internal string ContentTitle { get; private set; }

            internal string ContentText { get; private set; }

            internal int SmallIcon { get; private set; }

            internal Bitmap LargeIcon { get; private set; }

            internal int Color { get; private set; }

            internal int Priority { get; private set; }

            internal RemoteViews CustomContentView { get; private set; }

            internal Style Style { get; private set; }

            /// <summary>Sets the title.</summary>
            public Builder SetContentTitle(string title)
            {
                ContentTitle = title;
                return this;
            }

            /// <summary>Sets the text.</summary>
            public Builder SetContentText(string text)
            {
                ContentText = text;
                return this;
            }

            /// <summary>Sets the small icon resource.</summary>
            public Builder SetSmallIcon(int icon)
            {
                SmallIcon = icon;
                return this;
            }

            /// <summary>Sets the large icon.</summary>
            public Builder SetLargeIcon(Bitmap icon)
            {
                LargeIcon = icon;
                return this;
            }

            /// <summary>Sets the accent colour.</summary>
            public Builder SetColor(int argb)
            {
                Color = argb;
                return this;
            }

            /// <summary>Sets the priority.</summary>
            public Builder SetPriority(int priority)
            {
                Priority = priority;
                return this;
            }

            /// <summary>Sets a custom content view.</summary>
            public Builder SetCustomContentView(RemoteViews contentView)
            {
                CustomContentView = contentView;
                return this;
            }

            /// <summary>Sets the expanded style.</summary>
            public Builder SetStyle(Style style)
            {
                if (Style != style)
                {
                    Style = style;
                    style?.SetBuilder(this);
                }

                return this;
            }

            /// <summary>Builds the notification.</summary>
            public Notification Build()
            {
                return new Notification { Title = ContentTitle, Text = ContentText };
            }
        }

        /// <summary>
        /// An expanded notification layout attached to a builder.
        /// </summary>
        public abstract class Style : Java.Lang.Object
        {
            internal Builder Builder { get; private set; }

            internal void SetBuilder(Builder builder)
            {
                if (Builder != builder)
                {
                    Builder = builder;
                    builder?.SetStyle(this);
                }
            }

            /// <summary>Builds the notification of the attached builder (null when none).</summary>
            public Notification Build()
            {
                return Builder?.Build();
            }
        }

        /// <summary>
        /// A style showing a large block of text.
        /// </summary>
        public class BigTextStyle : Style
        {
            /// <summary>Creates the style with no builder.</summary>
            public BigTextStyle()
            {
            }

            /// <summary>Creates the style attached to <paramref name="builder"/>.</summary>
            public BigTextStyle(Builder builder)
            {
                SetBuilder(builder);
            }

            internal string Text { get; private set; }

            internal string BigContentTitle { get; private set; }

            internal string SummaryText { get; private set; }

            /// <summary>Sets the long text.</summary>
            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }

            /// <summary>Sets the title shown when expanded.</summary>
            public BigTextStyle SetBigContentTitle(string title)
            {
                BigContentTitle = title;
                return this;
            }

            /// <summary>Sets the summary line.</summary>
            public BigTextStyle SetSummaryText(string text)
            {
                SummaryText = text;
                return this;
            }
        }
    }
}
