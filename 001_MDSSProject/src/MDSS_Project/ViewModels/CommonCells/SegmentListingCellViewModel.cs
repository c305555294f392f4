/*
 * Backs one row of a route segment listing: route and segment text, a left icon and a
 * System.Drawing background color. It also holds plain fields for an identifier, a lowercase
 * search key and the ItemListing it was built from. Only the four properties raise change
 * notifications. The three public fields are set once in the constructor and change without
 * notification if reassigned.
 */
using System;
using System.Drawing;

namespace MDSS_Project
{
    public class SegmentListingCellViewModel : BaseCellViewModel
    {
        private string _route;

        private string _segment;

        private string _leftIcon;

        private Color _backgroundColor;

        public string SegmentIdent;

        public string SearchKey;

        public ItemListing Item;

        public string Route
        {
            get
            {
                return this._route;
            }
            set
            {
                this._route = value;
                RaisePropertyChanged(() => Route);
            }
        }

        public string Segment
        {
            get
            {
                return this._segment;
            }
            set
            {
                this._segment = value;
                RaisePropertyChanged(() => Segment);
            }
        }

        public string LeftIcon
        {
            get
            {
                return this._leftIcon;
            }
            set
            {
                this._leftIcon = value;
                RaisePropertyChanged(() => LeftIcon);
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return this._backgroundColor;
            }
            set
            {
                this._backgroundColor = value;
                RaisePropertyChanged(() => BackgroundColor);
            }
        }

        public SegmentListingCellViewModel(string route, string segment, string segmentIdent, Color backgroundColor, string leftIcon, ItemListing type)
        {
            Route = route;
            Segment = segment;
            BackgroundColor = backgroundColor;
            // SearchKey is route and segment joined by a space and lowercased, e.g. "I-35" and
            // "Exit 5" give "i-35 exit 5". A null route or segment contributes nothing, so the key
            // itself is never null.
            SearchKey = route + " " + segment;
            SearchKey = SearchKey.ToLower();
            SegmentIdent = segmentIdent;
            LeftIcon = leftIcon;
            Item = type;
        }
    }
}
