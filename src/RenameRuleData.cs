/*
 * A bindable model for one renaming rule in which each notifying setter raises PropertyChanged
 * only when its value actually changes. The constructor seeds Expression according to the rule's
 * target: file rules get the caller's prepopulated expression, and other rules get "$CurrentPath".
 * It then selects the rule type by index. RuleType maps that index to an enum and, as a side
 * effect of being read, writes the help text for that type into TagCloud. As a result, TagCloud
 * keeps its previous text until something reads RuleType.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Melratra
{
    /// <summary>
    /// the settings for a single renaming rule
    /// </summary>
    public class RenameRuleData : INotifyPropertyChanged
    {
        /// <summary>
        /// These defaults are overwritten by the constructor, which sets some fields directly and
        /// others through their setters so that change notifications fire.
        /// </summary>
        string _Pattern = string.Empty;
        string _Replacement = string.Empty;
        string _Expression = string.Empty;
        bool _IsActive = false;
        bool _IsEnabled = true;
        int _SelectedRuleTypeIndex = 0;

        public bool FileRule { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RenameRuleData(bool filerule, int typeIndex, string PrepopulatedExpression = "~")
        {
            _Pattern = string.Empty;
            _Replacement = string.Empty;
            _Expression = string.Empty;

            _IsEnabled = true;

            // Empty at construction; help text appears only once RuleType is read.
            _TagCloud = "";

            FileRule = filerule;
            // Example: new RenameRuleData(true, 1) gets Expression "~" from the default argument,
            // while new RenameRuleData(false, 1) gets "$CurrentPath".
            if (FileRule)
                Expression = PrepopulatedExpression;
            else
                Expression = "$CurrentPath";
            // _IsActive starts false, so this always raises IsActive during construction.
            IsActive = true;
            IgnoreCase = false;
            // A typeIndex of 0 equals the field's default, so the setter returns early and raises
            // nothing. Any other index raises SelectedRuleTypeIndex and RuleType.
            SelectedRuleTypeIndex = typeIndex;
        }
        public string Pattern
        {
            get
            {
                return _Pattern;
            }
            set
            {
                // Assigning the current value is a no-op with no notification; the other notifying
                // setters follow the same pattern.
                if (_Pattern == value)
                {
                    return;
                }
                _Pattern = value;
                OnPropertyChanged("Pattern");
            }
        }
        public string Replacement
        {
            get { return _Replacement; }
            set
            {
                if (_Replacement == value)
                {
                    return;
                }
                _Replacement = value;
                OnPropertyChanged("Replacement");
            }
        }
        public string Expression
        {
            get { return _Expression; }
            set
            {
                if (_Expression == value)
                {
                    return;
                }
                _Expression = value;
                OnPropertyChanged("Expression");
            }
        }
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (_IsActive == value)
                {
                    return;
                }
                _IsActive = value;
                OnPropertyChanged("IsActive");
            }
        }
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled == value)
                {
                    return;
                }
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// Plain auto-property with no change notification, so bound views are not told when it
        /// changes.
        /// </summary>
        public bool IgnoreCase { get; set; }

        public RuleTypeEnum RuleType
        {
            get
            {
                // Reading this getter writes TagCloud, which can raise PropertyChanged for
                // TagCloud from inside a property read. Example: index 1 stores the pattern help
                // text and returns RegEx.
                switch (_SelectedRuleTypeIndex)
                {
                    case 0:
                        TagCloud = "* Original filename \n~ Output from previous rule \n$M Month \n$D Day \n$Y Year \n$H Hour \n$N Minute \n# Seqential number\n\nex: $Y-$M-$D * ###ab \nout: 2015-12-31 MyFile 001ab";
                        return RuleTypeEnum.Simple;
                    case 1:
                        TagCloud = "RegEx Replace Pattern \n$ end of string\n ^ start of string\n [0-9]+ match numbers\n [A-Z]+ match word...";
                        return RuleTypeEnum.RegEx;
                    case 2:
                        TagCloud = "$Track \n$Song \n$Artist \n$Album \n$Year \n$Bitrate \n$Length \n\nex: $Artist - $Track $Song \nout: P.O.D - 02 Alive";
                        return RuleTypeEnum.MP3;
                    case 3:
                        TagCloud = "$Resolution \n$Color \n$DPI \n$mm \n$Shutter \n$F \n$ISO \n$DateTaken (EXIF date block) \n$D or $M or $Y (EXIF Date) \n$H or $m or $s (EXIF Time)\n \nex: IMG_## ($Resolution) $Color \nout: IMG_01 (320x240) RGB";
                        return RuleTypeEnum.Image;
                    case 4:
                        TagCloud = "$Resolution \n$Bitrate \n$FourCC \n$Framerate \n$Length \n \nex: * $Framerate $Length \nout: Zeitgeist 25fps 2:09:11";
                        return RuleTypeEnum.Video;
                    case 5:
                        TagCloud = "$Author \n$Characters \n$Pages \n \nex: $Author-Report ($Pages) \nout: John-Report (2 Pages)";
                        return RuleTypeEnum.Document;
                    // Indices outside 0–5 return Simple but leave TagCloud unchanged.
                    default:
                        return RuleTypeEnum.Simple;
                }
            }
        }
        public int SelectedRuleTypeIndex
        {
            get { return _SelectedRuleTypeIndex; }
            set
            {
                if (_SelectedRuleTypeIndex == value)
                {
                    return;
                }
                // Changing the type forces the rule active and enabled before the new index is
                // stored. Those setters notify only if their values actually change.
                IsActive = true;
                IsEnabled = true;
                _SelectedRuleTypeIndex = value;
                OnPropertyChanged("SelectedRuleTypeIndex");
                // Raising RuleType lets listeners re-read it, and that read is what refreshes
                // TagCloud.
                OnPropertyChanged("RuleType");
            }
        }
        private string _TagCloud;
        public string TagCloud
        {
            get { return _TagCloud; }
            set
            {
                if (_TagCloud == value)
                {
                    return;
                }
                _TagCloud = value;
                OnPropertyChanged("TagCloud");
            }
        }
    }
}
