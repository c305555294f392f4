/*
 * Holds the bindable state of one alert cell: a description string, a variable string, and four
 * numbered series of 24 slots each. The series are foreground colors Color0 to Color23, float
 * widths BWidth0 to BWidth23, background colors BGColor0 to BGColor23 and commands Command0 to
 * Command23. Every text, color and width property is backed by a field, and its setter stores the
 * value and then raises a change notification, so a bound view updates after each assignment.
 * Commands have private setters and are filled once, in the constructor, by building each property
 * name from a list index and assigning it through reflection.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Drawing;
using System.Collections.Generic;

namespace MDSS_Project
{
    /// <summary>
    /// RaisePropertyChanged is reached through BaseCellViewModel. Each setter below passes it a
    /// lambda rather than a string, so the notified name comes from the expression and stays
    /// correct if the property is renamed.
    /// </summary>
    public class RouteAlertCellViewModel : BaseCellViewModel
    {
        /// <summary>
        /// Null until the constructor assigns it. The constructor passes its argument through
        /// unchanged, so a null description stays null.
        /// </summary>
        private string _description;
        /// <summary>
        /// Every assignment raises PropertyChanged for Description, including the one made in the
        /// constructor.
        /// </summary>
        public string Description
        {
            get { return _description; }
            // No equality check guards the store, so assigning the same text again still raises a
            // notification and makes bound views refresh.
            set { _description = value; RaisePropertyChanged(() => Description); }
        }

        /// <summary>
        /// Second string carried by the cell. The constructor sets it once, and the public setter
        /// lets it be replaced later with the same notification as Description.
        /// </summary>
        private string _variable;
        public string Variable
        {
            get { return _variable; }
            set { _variable = value; RaisePropertyChanged(() => Variable); }
        }

        /// <summary>
        /// Color0 to Color23 start as default(Color), which is Color.Empty: alpha 0, red 0, green
        /// 0, blue 0, with IsEmpty true. An unset slot is therefore fully transparent, unlike the
        /// BGColor series, which defaults to opaque black.
        /// </summary>
        private Color _color0;
        /// <summary>
        /// Each ColorN property follows one pattern: read the field, or write it and notify under
        /// that property's own name. Color1 to Color23 repeat it with only the index changed, so
        /// editing a slot means editing both its field and its own lambda; a lambda naming the
        /// wrong property would notify the wrong binding.
        /// </summary>
        public Color Color0
        {
            get { return _color0; }
            set { _color0 = value; RaisePropertyChanged(() => Color0); }
        }

        private Color _color1;
        public Color Color1
        {
            get { return _color1; }
            set { _color1 = value; RaisePropertyChanged(() => Color1); }
        }

        private Color _color2;
        public Color Color2
        {
            get { return _color2; }
            set { _color2 = value; RaisePropertyChanged(() => Color2); }
        }

        private Color _color3;
        public Color Color3
        {
            get { return _color3; }
            set { _color3 = value; RaisePropertyChanged(() => Color3); }
        }

        private Color _color4;
        public Color Color4
        {
            get { return _color4; }
            set { _color4 = value; RaisePropertyChanged(() => Color4); }
        }

        private Color _color5;
        public Color Color5
        {
            get { return _color5; }
            set { _color5 = value; RaisePropertyChanged(() => Color5); }
        }

        private Color _color6;
        public Color Color6
        {
            get { return _color6; }
            set { _color6 = value; RaisePropertyChanged(() => Color6); }
        }

        private Color _color7;
        public Color Color7
        {
            get { return _color7; }
            set { _color7 = value; RaisePropertyChanged(() => Color7); }
        }

        private Color _color8;
        public Color Color8
        {
            get { return _color8; }
            set { _color8 = value; RaisePropertyChanged(() => Color8); }
        }

        private Color _color9;
        public Color Color9
        {
            get { return _color9; }
            set { _color9 = value; RaisePropertyChanged(() => Color9); }
        }

        private Color _color10;
        public Color Color10
        {
            get { return _color10; }
            set { _color10 = value; RaisePropertyChanged(() => Color10); }
        }

        private Color _color11;
        public Color Color11
        {
            get { return _color11; }
            set { _color11 = value; RaisePropertyChanged(() => Color11); }
        }

        private Color _color12;
        public Color Color12
        {
            get { return _color12; }
            set { _color12 = value; RaisePropertyChanged(() => Color12); }
        }

        private Color _color13;
        public Color Color13
        {
            get { return _color13; }
            set { _color13 = value; RaisePropertyChanged(() => Color13); }
        }

        private Color _color14;
        public Color Color14
        {
            get { return _color14; }
            set { _color14 = value; RaisePropertyChanged(() => Color14); }
        }

        private Color _color15;
        public Color Color15
        {
            get { return _color15; }
            set { _color15 = value; RaisePropertyChanged(() => Color15); }
        }

        private Color _color16;
        public Color Color16
        {
            get { return _color16; }
            set { _color16 = value; RaisePropertyChanged(() => Color16); }
        }

        private Color _color17;
        public Color Color17
        {
            get { return _color17; }
            set { _color17 = value; RaisePropertyChanged(() => Color17); }
        }

        private Color _color18;
        public Color Color18
        {
            get { return _color18; }
            set { _color18 = value; RaisePropertyChanged(() => Color18); }
        }

        private Color _color19;
        public Color Color19
        {
            get { return _color19; }
            set { _color19 = value; RaisePropertyChanged(() => Color19); }
        }

        private Color _color20;
        public Color Color20
        {
            get { return _color20; }
            set { _color20 = value; RaisePropertyChanged(() => Color20); }
        }

        private Color _color21;
        public Color Color21
        {
            get { return _color21; }
            set { _color21 = value; RaisePropertyChanged(() => Color21); }
        }

        private Color _color22;
        public Color Color22
        {
            get { return _color22; }
            set { _color22 = value; RaisePropertyChanged(() => Color22); }
        }

        /// <summary>
        /// Color23 closes the series at index 23, matching BWidth23, BGColor23 and Command23. The
        /// shared suffix is the only link between the series, because no member of this class reads
        /// one series to set another.
        /// </summary>
        private Color _color23;
        public Color Color23
        {
            get { return _color23; }
            set { _color23 = value; RaisePropertyChanged(() => Color23); }
        }

        /// <summary>
        /// BWidth0 to BWidth23 are floats set explicitly to 0, the value a float field would take
        /// anyway. Nothing in this class clamps them, so negative or very large values reach the
        /// bound view unchanged.
        /// </summary>
        private float _bWidth0 = 0;
        public float BWidth0
        {
            get { return _bWidth0; }
            // The value is stored before the notification is raised, so a listener that reads
            // BWidth0 inside its handler already sees the new value; swapping the two steps would
            // hand it the old one.
            set { _bWidth0 = value; RaisePropertyChanged(() => BWidth0); }
        }

        private float _bWidth1 = 0;
        public float BWidth1
        {
            get { return _bWidth1; }
            set { _bWidth1 = value; RaisePropertyChanged(() => BWidth1); }
        }

        private float _bWidth2 = 0;
        public float BWidth2
        {
            get { return _bWidth2; }
            set { _bWidth2 = value; RaisePropertyChanged(() => BWidth2); }
        }

        private float _bWidth3 = 0;
        public float BWidth3
        {
            get { return _bWidth3; }
            set { _bWidth3 = value; RaisePropertyChanged(() => BWidth3); }
        }

        private float _bWidth4 = 0;
        public float BWidth4
        {
            get { return _bWidth4; }
            set { _bWidth4 = value; RaisePropertyChanged(() => BWidth4); }
        }

        private float _bWidth5 = 0;
        public float BWidth5
        {
            get { return _bWidth5; }
            set { _bWidth5 = value; RaisePropertyChanged(() => BWidth5); }
        }

        private float _bWidth6 = 0;
        public float BWidth6
        {
            get { return _bWidth6; }
            set { _bWidth6 = value; RaisePropertyChanged(() => BWidth6); }
        }

        private float _bWidth7 = 0;
        public float BWidth7
        {
            get { return _bWidth7; }
            set { _bWidth7 = value; RaisePropertyChanged(() => BWidth7); }
        }

        private float _bWidth8 = 0;
        public float BWidth8
        {
            get { return _bWidth8; }
            set { _bWidth8 = value; RaisePropertyChanged(() => BWidth8); }
        }

        private float _bWidth9 = 0;
        public float BWidth9
        {
            get { return _bWidth9; }
            set { _bWidth9 = value; RaisePropertyChanged(() => BWidth9); }
        }

        private float _bWidth10 = 0;
        public float BWidth10
        {
            get { return _bWidth10; }
            set { _bWidth10 = value; RaisePropertyChanged(() => BWidth10); }
        }

        private float _bWidth11 = 0;
        public float BWidth11
        {
            get { return _bWidth11; }
            set { _bWidth11 = value; RaisePropertyChanged(() => BWidth11); }
        }

        private float _bWidth12 = 0;
        public float BWidth12
        {
            get { return _bWidth12; }
            set { _bWidth12 = value; RaisePropertyChanged(() => BWidth12); }
        }

        private float _bWidth13 = 0;
        public float BWidth13
        {
            get { return _bWidth13; }
            set { _bWidth13 = value; RaisePropertyChanged(() => BWidth13); }
        }

        private float _bWidth14 = 0;
        public float BWidth14
        {
            get { return _bWidth14; }
            set { _bWidth14 = value; RaisePropertyChanged(() => BWidth14); }
        }

        private float _bWidth15 = 0;
        public float BWidth15
        {
            get { return _bWidth15; }
            set { _bWidth15 = value; RaisePropertyChanged(() => BWidth15); }
        }

        private float _bWidth16 = 0;
        public float BWidth16
        {
            get { return _bWidth16; }
            set { _bWidth16 = value; RaisePropertyChanged(() => BWidth16); }
        }

        private float _bWidth17 = 0;
        public float BWidth17
        {
            get { return _bWidth17; }
            set { _bWidth17 = value; RaisePropertyChanged(() => BWidth17); }
        }

        private float _bWidth18 = 0;
        public float BWidth18
        {
            get { return _bWidth18; }
            set { _bWidth18 = value; RaisePropertyChanged(() => BWidth18); }
        }

        private float _bWidth19 = 0;
        public float BWidth19
        {
            get { return _bWidth19; }
            set { _bWidth19 = value; RaisePropertyChanged(() => BWidth19); }
        }

        private float _bWidth20 = 0;
        public float BWidth20
        {
            get { return _bWidth20; }
            set { _bWidth20 = value; RaisePropertyChanged(() => BWidth20); }
        }

        private float _bWidth21 = 0;
        public float BWidth21
        {
            get { return _bWidth21; }
            set { _bWidth21 = value; RaisePropertyChanged(() => BWidth21); }
        }

        private float _bWidth22 = 0;
        public float BWidth22
        {
            get { return _bWidth22; }
            set { _bWidth22 = value; RaisePropertyChanged(() => BWidth22); }
        }

        private float _bWidth23 = 0;
        public float BWidth23
        {
            get { return _bWidth23; }
            set { _bWidth23 = value; RaisePropertyChanged(() => BWidth23); }
        }

        /// <summary>
        /// BGColor0 to BGColor23 default to Color.FromArgb(0, 0, 0). That overload sets alpha to
        /// 255, giving opaque black whose ToArgb() is -16777216. Comparing such a default with
        /// Color.Black using == gives false, because Color equality also compares the known-color
        /// and name state, so compare ToArgb() values instead.
        /// </summary>
        private Color _bgColor0 = Color.FromArgb(0, 0, 0);
        public Color BGColor0
        {
            get { return _bgColor0; }
            set { _bgColor0 = value; RaisePropertyChanged(() => BGColor0); }
        }

        private Color _bgColor1 = Color.FromArgb(0, 0, 0);
        public Color BGColor1
        {
            get { return _bgColor1; }
            set { _bgColor1 = value; RaisePropertyChanged(() => BGColor1); }
        }

        private Color _bgColor2 = Color.FromArgb(0, 0, 0);
        public Color BGColor2
        {
            get { return _bgColor2; }
            set { _bgColor2 = value; RaisePropertyChanged(() => BGColor2); }
        }

        private Color _bgColor3 = Color.FromArgb(0, 0, 0);
        public Color BGColor3
        {
            get { return _bgColor3; }
            set { _bgColor3 = value; RaisePropertyChanged(() => BGColor3); }
        }

        private Color _bgColor4 = Color.FromArgb(0, 0, 0);
        public Color BGColor4
        {
            get { return _bgColor4; }
            set { _bgColor4 = value; RaisePropertyChanged(() => BGColor4); }
        }

        private Color _bgColor5 = Color.FromArgb(0, 0, 0);
        public Color BGColor5
        {
            get { return _bgColor5; }
            set { _bgColor5 = value; RaisePropertyChanged(() => BGColor5); }
        }

        private Color _bgColor6 = Color.FromArgb(0, 0, 0);
        public Color BGColor6
        {
            get { return _bgColor6; }
            set { _bgColor6 = value; RaisePropertyChanged(() => BGColor6); }
        }

        private Color _bgColor7 = Color.FromArgb(0, 0, 0);
        public Color BGColor7
        {
            get { return _bgColor7; }
            set { _bgColor7 = value; RaisePropertyChanged(() => BGColor7); }
        }

        private Color _bgColor8 = Color.FromArgb(0, 0, 0);
        public Color BGColor8
        {
            get { return _bgColor8; }
            set { _bgColor8 = value; RaisePropertyChanged(() => BGColor8); }
        }

        private Color _bgColor9 = Color.FromArgb(0, 0, 0);
        public Color BGColor9
        {
            get { return _bgColor9; }
            set { _bgColor9 = value; RaisePropertyChanged(() => BGColor9); }
        }

        private Color _bgColor10 = Color.FromArgb(0, 0, 0);
        public Color BGColor10
        {
            get { return _bgColor10; }
            set { _bgColor10 = value; RaisePropertyChanged(() => BGColor10); }
        }

        private Color _bgColor11 = Color.FromArgb(0, 0, 0);
        public Color BGColor11
        {
            get { return _bgColor11; }
            set { _bgColor11 = value; RaisePropertyChanged(() => BGColor11); }
        }

        private Color _bgColor12 = Color.FromArgb(0, 0, 0);
        public Color BGColor12
        {
            get { return _bgColor12; }
            set { _bgColor12 = value; RaisePropertyChanged(() => BGColor12); }
        }

        private Color _bgColor13 = Color.FromArgb(0, 0, 0);
        public Color BGColor13
        {
            get { return _bgColor13; }
            set { _bgColor13 = value; RaisePropertyChanged(() => BGColor13); }
        }

        private Color _bgColor14 = Color.FromArgb(0, 0, 0);
        public Color BGColor14
        {
            get { return _bgColor14; }
            set { _bgColor14 = value; RaisePropertyChanged(() => BGColor14); }
        }

        private Color _bgColor15 = Color.FromArgb(0, 0, 0);
        public Color BGColor15
        {
            get { return _bgColor15; }
            set { _bgColor15 = value; RaisePropertyChanged(() => BGColor15); }
        }

        private Color _bgColor16 = Color.FromArgb(0, 0, 0);
        public Color BGColor16
        {
            get { return _bgColor16; }
            set { _bgColor16 = value; RaisePropertyChanged(() => BGColor16); }
        }

        private Color _bgColor17 = Color.FromArgb(0, 0, 0);
        public Color BGColor17
        {
            get { return _bgColor17; }
            set { _bgColor17 = value; RaisePropertyChanged(() => BGColor17); }
        }

        private Color _bgColor18 = Color.FromArgb(0, 0, 0);
        public Color BGColor18
        {
            get { return _bgColor18; }
            set { _bgColor18 = value; RaisePropertyChanged(() => BGColor18); }
        }

        private Color _bgColor19 = Color.FromArgb(0, 0, 0);
        public Color BGColor19
        {
            get { return _bgColor19; }
            set { _bgColor19 = value; RaisePropertyChanged(() => BGColor19); }
        }

        private Color _bgColor20 = Color.FromArgb(0, 0, 0);
        public Color BGColor20
        {
            get { return _bgColor20; }
            set { _bgColor20 = value; RaisePropertyChanged(() => BGColor20); }
        }

        private Color _bgColor21 = Color.FromArgb(0, 0, 0);
        public Color BGColor21
        {
            get { return _bgColor21; }
            set { _bgColor21 = value; RaisePropertyChanged(() => BGColor21); }
        }

        private Color _bgColor22 = Color.FromArgb(0, 0, 0);
        public Color BGColor22
        {
            get { return _bgColor22; }
            set { _bgColor22 = value; RaisePropertyChanged(() => BGColor22); }
        }

        private Color _bgColor23 = Color.FromArgb(0, 0, 0);
        /// <summary>
        /// Last background slot. Like the other 23, it keeps its opaque black default unless a
        /// caller assigns it after construction.
        /// </summary>
        public Color BGColor23
        {
            get { return _bgColor23; }
            set { _bgColor23 = value; RaisePropertyChanged(() => BGColor23); }
        }

        /// <summary>
        /// Command0 to Command23 are auto-properties that raise no change notification. Code
        /// outside this class cannot assign them through the property, and replacing one after
        /// construction would not tell a bound view.
        /// </summary>
        public IMvxCommand Command0 { get; private set; }
        public IMvxCommand Command1 { get; private set; }
        public IMvxCommand Command2 { get; private set; }
        public IMvxCommand Command3 { get; private set; }
        public IMvxCommand Command4 { get; private set; }
        public IMvxCommand Command5 { get; private set; }
        public IMvxCommand Command6 { get; private set; }
        public IMvxCommand Command7 { get; private set; }
        public IMvxCommand Command8 { get; private set; }
        public IMvxCommand Command9 { get; private set; }
        public IMvxCommand Command10 { get; private set; }
        public IMvxCommand Command11 { get; private set; }
        public IMvxCommand Command12 { get; private set; }
        public IMvxCommand Command13 { get; private set; }
        public IMvxCommand Command14 { get; private set; }
        public IMvxCommand Command15 { get; private set; }
        public IMvxCommand Command16 { get; private set; }
        public IMvxCommand Command17 { get; private set; }
        public IMvxCommand Command18 { get; private set; }
        public IMvxCommand Command19 { get; private set; }
        public IMvxCommand Command20 { get; private set; }
        public IMvxCommand Command21 { get; private set; }
        public IMvxCommand Command22 { get; private set; }
        /// <summary>
        /// Command23 is the highest index, so the constructor can place at most 24 commands.
        /// </summary>
        public IMvxCommand Command23 { get; private set; }

        /// <summary>
        /// The commands list maps by position: entry i becomes property Command i. For example, a
        /// list of three commands fills Command0, Command1 and Command2 and leaves Command3 to
        /// Command23 null. A null list throws NullReferenceException at commands.Count, and a null
        /// entry stores null in its slot.
        /// </summary>
        public RouteAlertCellViewModel(string description, string variable, List<IMvxCommand> commands)
        {
            // Assigned through the properties rather than the fields, so notifications fire during
            // construction, before any caller holds the instance.
            Description = description;
            Variable = variable;
            // Each pass looks up the public property named "Command" + i and calls SetValue, which
            // also reaches the private setter. With 25 entries the lookup for "Command24" returns
            // null and SetValue throws NullReferenceException after Command0 to Command23 are set,
            // so the constructor fails and the caller gets no instance.
            for (int i = 0; i < commands.Count; i++)
                typeof(RouteAlertCellViewModel).GetProperty("Command" + i).SetValue(this, commands[i]);
        }
    }
}
