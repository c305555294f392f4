/*
 * Holds the bindable state of one maintenance cell: title, info text, icon string, title color,
 * two line-hiding flags, and optional accept and decline commands. Whether each command is present
 * decides whether its button shows. The constructor assigns every value through its notifying
 * setter, then clears the visibility flag of each command that was passed as null.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Drawing;

namespace MDSS_Project
{
    public class RouteMaintCellViewModel : BaseCellViewModel
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged(() => Title); }
        }

        private string _info;
        public string Info
        {
            get { return _info; }
            set { _info = value; RaisePropertyChanged(() => Info); }
        }

        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set { _icon = value; RaisePropertyChanged(() => Icon); }
        }

        private Color _titleColor;
        public Color TitleColor
        {
            get { return _titleColor; }
            set { _titleColor = value; RaisePropertyChanged(() => TitleColor); }
        }

        private bool _lineHidden;
        public bool LineHidden
        {
            get { return _lineHidden; }
            set { _lineHidden = value; RaisePropertyChanged(() => LineHidden); }
        }

        private bool _lineTopHidden;
        public bool LineTopHidden
        {
            get { return _lineTopHidden; }
            set { _lineTopHidden = value; RaisePropertyChanged(() => LineTopHidden); }
        }

        /// <summary>
        /// Both button flags start true and are cleared only by the null checks at the end of the
        /// constructor; a caller can still set them directly afterwards.
        /// </summary>
        private bool _acceptVisible = true;
        public bool AcceptVisible
        {
            get { return _acceptVisible; }
            set { _acceptVisible = value; RaisePropertyChanged(() => AcceptVisible); }
        }

        private bool _declineVisible = true;
        public bool DeclineVisible
        {
            get { return _declineVisible; }
            set { _declineVisible = value; RaisePropertyChanged(() => DeclineVisible); }
        }

        public IMvxCommand AcceptCommand { get; private set; }

        public IMvxCommand DeclineCommand { get; private set; }

        /// <summary>
        /// Takes IMvxAsyncCommand arguments but stores them in IMvxCommand properties, which the
        /// async interface extends. Callers must therefore pass async commands, while bindings see
        /// only the plain command interface.
        /// </summary>
        public RouteMaintCellViewModel(string title, string info, string icon, Color titleColor, bool lineHidden, bool lineTopHidden, IMvxAsyncCommand acceptCommand, IMvxAsyncCommand declineCommand)
        {
            Title = title;
            Info = info;
            Icon = icon;
            TitleColor = titleColor;
            LineHidden = lineHidden;
            LineTopHidden = lineTopHidden;

            AcceptCommand = acceptCommand;
            DeclineCommand = declineCommand;

            // Runs after the assignments so each check sees the stored command. For example, a
            // null acceptCommand with a non-null declineCommand gives AcceptVisible false and
            // DeclineVisible true.
            if (AcceptCommand == null) AcceptVisible = false;
            if (DeclineCommand == null) DeclineVisible = false;
        }
    }
}
