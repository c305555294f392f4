/*
 * Backs a cell with two text boxes, each with a caption above and below it. Editing either box
 * stores the new text and then runs a wrapper command, which forwards the box's current text to a
 * command supplied by the caller. Through DoInteraction, the owner can push a boolean signal to
 * anything subscribed to Interaction.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace MDSS_Project
{
    public class TwoEditableTextBoxCellViewModel : BaseCellViewModel
    {
        private string _topText1;
        public string TopText1
        {
            get { return _topText1; }
            set
            {
                _topText1 = value;
                RaisePropertyChanged(() => TopText1);
            }
        }

        private string _topText2;
        public string TopText2
        {
            get { return _topText2; }
            set
            {
                _topText2 = value;
                RaisePropertyChanged(() => TopText2);
            }
        }

        private string _bottomText1;
        public string BottomText1
        {
            get { return _bottomText1; }
            set
            {
                _bottomText1 = value;
                RaisePropertyChanged(() => BottomText1);
            }
        }


        private string _bottomText2;
        public string BottomText2
        {
            get { return _bottomText2; }
            set
            {
                _bottomText2 = value;
                RaisePropertyChanged(() => BottomText2);
            }
        }

        private string _textBoxText1;
        public string TextBoxText1
        {
            get { return _textBoxText1; }
            set
            {
                _textBoxText1 = value;
                // Command1 is still null while the constructor assigns the starting text, so that
                // first value does not run the command; only later edits do.
                if (Command1 != null)
                    Command1.Execute();
                RaisePropertyChanged(() => TextBoxText1);
            }
        }

        private string _textBoxText2;
        public string TextBoxText2
        {
            get { return _textBoxText2; }
            set
            {
                _textBoxText2 = value;
                if (Command2 != null)
                    Command2.Execute();
                RaisePropertyChanged(() => TextBoxText2);
            }
        }

        public IMvxCommand Command1 { get; private set; }
        public IMvxCommand Command2 { get; private set; }


        /// <summary>
        /// Whatever subscribes to Interaction receives each value passed to DoInteraction.
        /// </summary>
        private MvxInteraction<bool> _interaction = new MvxInteraction<bool>();
        public IMvxInteraction<bool> Interaction => _interaction;

        public TwoEditableTextBoxCellViewModel(string topText1, string topText2, string textBoxText1, string textBoxText2, string bottomText1, string bottomText2, IMvxCommand command1, IMvxCommand command2)
        {
            TopText1 = topText1;
            TopText2 = topText2;

            TextBoxText1 = textBoxText1;
            TextBoxText2 = textBoxText2;

            BottomText1 = bottomText1;
            BottomText2 = bottomText2;

            // The wrapper reads TextBoxText1 when it runs, not when it is created, so it forwards
            // the text the box holds at that moment. For example, typing "1" then "2" forwards "1"
            // and then "12". Because command1 and command2 are called inside the wrappers, every
            // later edit relies on them being non-null.
            Command1 = new MvxCommand(() => command1.Execute(TextBoxText1));
            Command2 = new MvxCommand(() => command2.Execute(TextBoxText2));
        }

        public void DoInteraction(bool b)
        {
            _interaction.Raise(b);
        }
    }
}
