/*
 * Messenger message that reports a downloaded camera image, carrying the image URL and an optional
 * last-modified time for subscribers.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace MDSS_Project.Models.Messages
{
    public class CameraImageDownloadedMessage : MvxMessage
    {
        public readonly string Url;
        /// <summary>
        /// Null when no last-modified time was passed to the constructor.
        /// </summary>
        public readonly DateTimeOffset? LastModified;

        public CameraImageDownloadedMessage(object sender, DateTimeOffset? lastModified, string url) : base(sender)
        {
            LastModified = lastModified;
            Url = url;
        }
    }
}
