/*
 * View model for the registration form, whose bound properties hold the entered values. Each
 * change to a required field re-queries RegisterCommand's CanExecute, so registering is possible
 * only once names, email and a matching password of six or more characters are present.
 * MaleCommand and FemaleCommand set the gender, which raises change notices for the derived image
 * and color properties. Family size and birthday expose display text that falls back to a
 * placeholder while unset. RegisterCommand builds a user with a profile, awaits
 * DataService.UserRegister while IsBusy is set, and on success closes the modal and shows a
 * confirmation.
 */
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using ImageSource = Xamarin.Forms.ImageSource;
using System.Text.RegularExpressions;
using EvleDor.Resx;
using System;

namespace EvleDor
{
    public class LoginRegisterViewModel : ViewModelBase
    {
        /// <summary>
        /// Each command is created lazily on the first read of its property, so these fields stay
        /// null until the UI binds to them.
        /// </summary>
        Xamarin.Forms.Command _cancelCommand;
        Xamarin.Forms.Command _registerCommand;
        Xamarin.Forms.Command _maleCommand;
        Xamarin.Forms.Command _femaleCommand;
        Gender _userGender;
        string _firstName;
        string _lastName;
        string _nickName;
        string _email;
        string _password;
        string _confirmPassword;
        /// <summary>
        /// Zero means no family size has been chosen yet, and FamilyText shows the placeholder.
        /// </summary>
        int _familySize;
        /// <summary>
        /// DateTime.MinValue, the default, means no birthday has been chosen yet, and BirthdayText
        /// shows the placeholder.
        /// </summary>
        System.DateTime _birthDay;
        string _location;

        public LoginRegisterViewModel()
        {

        }
        public Gender UserGender
        {
            get { return _userGender; }
            set
            {
                // Notifications are raised only when SetProperty reports a change, and they cover
                // all four derived properties so both gender buttons repaint together.
                if (SetProperty(ref _userGender, value))
                {
                    this.OnPropertyChanged("ImageMale");
                    this.OnPropertyChanged("ImageFemale");
                    this.OnPropertyChanged("ColorFemale");
                    this.OnPropertyChanged("ColorMale");
                    // Until something reads RegisterCommand the field is null and there is no
                    // CanExecute to refresh.
                    if (_registerCommand!=null)
                        _registerCommand.ChangeCanExecute();
                }
            }
        }
        public ImageSource ImageMale
        {
            get
            {
                // Only Male selects this image; Female or any other value of Gender shows the
                // unselected one.
                if (_userGender == Gender.Male)
                {
                    return ImageSource.FromFile("ic_male_selected.png");
                }
                else
                {
                    return ImageSource.FromFile("ic_male_unselected.png");
                }
            }
        }
        public Xamarin.Forms.Color ColorMale
        {
            get
            {
                if (_userGender == Gender.Male)
                {
                    // A dark gray marks the selected gender and a light gray the other one;
                    // ColorFemale uses the same pair.
                    return Xamarin.Forms.Color.FromRgb(68, 64, 65);
                }
                else
                {
                    return Xamarin.Forms.Color.FromRgb(197, 195, 193);
                }
            }
        }
        public Xamarin.Forms.Color ColorFemale
        {
            get
            {
                if (_userGender == Gender.Female)
                {
                    return Xamarin.Forms.Color.FromRgb(68, 64, 65);
                }
                else
                {
                    return Xamarin.Forms.Color.FromRgb(197, 195, 193);
                }
            }
        }
        public ImageSource ImageFemale
        {
            get
            {
                if (_userGender == Gender.Female)
                {
                    return ImageSource.FromFile("ic_female_selected.png");
                }
                else
                {
                    return ImageSource.FromFile("ic_female_unselected.png");
                }
            }
        }
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (SetProperty(ref _firstName, value))
                    if (_registerCommand!=null)
                    _registerCommand.ChangeCanExecute();
            }
        }
        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (SetProperty(ref _lastName, value))
                    if (_registerCommand!=null)
                    _registerCommand.ChangeCanExecute();
            }
        }
        public string NickName
        {
            get { return _nickName; }
            set
            {
                if (SetProperty(ref _nickName, value))
                    if (_registerCommand!=null)
                    _registerCommand.ChangeCanExecute();
            }
        }
        public string Email
        {
            get { return _email; }
            set
            {
                if(SetProperty(ref _email, value))
                if (_registerCommand!=null)
                _registerCommand.ChangeCanExecute();
            }
        }
        public string TextPasswordError
        {
            get
            {
                // An empty password shows no error, so the form does not complain before anything
                // is typed.
                if (string.IsNullOrEmpty(this.Password))
                    return null;
                // RegisterCommand's CanExecute blocks the same short or mismatched password.
                if (this.Password.Length <6)
                {
                    return AppResources.MessageErrorPasswordTooShort;
                }
                // Length is checked first, so "abc" with a confirmation of "abd" reports too short
                // rather than a mismatch.
                if (this.Password != this.ConfirmPassword)
                {
                    return AppResources.MessageErrorPasswordDontMatch;
                }
                return null;
            }
        }
        public string Password
        {
            get { return _password; }
            set
            {
                if(SetProperty(ref _password, value)){
                if(_registerCommand!=null)
                    _registerCommand.ChangeCanExecute();
                // TextPasswordError depends on both password fields, so a change to either one
                // must refresh it.
                this.OnPropertyChanged("TextPasswordError");
                }
            }
        }
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if(SetProperty(ref _confirmPassword, value)){
                if(_registerCommand!=null)
                    _registerCommand.ChangeCanExecute();
                this.OnPropertyChanged("TextPasswordError");
                }
            }
        }
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(async o => 
        {
            
            try
            {
                // Any failure to pop, for example when no modal page is open, is swallowed so
                // cancelling never throws.
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch { }
        }, o => true));
        public ICommand MaleCommand => _maleCommand ?? (_maleCommand = new Command(o => 
        {
            UserGender = Gender.Male;
        }, o => true));
        public ICommand FemaleCommand => _femaleCommand ?? (_femaleCommand = new Command(o => 
        {
            UserGender = Gender.Female;
        }, o => true));
        public int FamilySize
        {
            get { return _familySize; }
            set { 
                // FamilyText is derived from this value and must be refreshed whenever it changes.
                if(this.SetProperty(ref _familySize, value))
                    this.OnPropertyChanged("FamilyText");
            }
        }
        public string FamilyText
        {
            get
            {
                if (_familySize == 0)
                {
                    return AppResources.RegistrationPlaceholderFamilySize;
                }
                else
                {
                    return _familySize.ToString();
                }
            }
        }
        public System.DateTime Birthday
        {
            get { return _birthDay; }
            set
            { 
                // BirthdayText is derived from this value and is refreshed with it.
                if(this.SetProperty(ref _birthDay, value))
                    this.OnPropertyChanged("BirthdayText");
            }
        }
        public string BirthdayText
        {
            get
            {
                if (_birthDay == DateTime.MinValue)
                {
                    return AppResources.RegistrationPlaceholderBirthdate;
                }
                else
                {
                    // The "d" format gives the short date pattern of the current culture.
                    return _birthDay.ToString("d");
                }
            }
        }
        public string Location
        {
            get { return _location; }
            // Location is optional, so a change does not re-query RegisterCommand's CanExecute.
            set { SetProperty(ref _location, value); }
        }
        public ICommand RegisterCommand => _registerCommand ?? (_registerCommand = new Command(async o => {
            // The account is flagged as a new, non-guest user; the remaining form values go into
            // the attached profile.
            var user = new TorratecUser()
            {
                Email = this.Email,
                Password = this.Password,
                IsNew = true,
                IsGuest = false
            };
            user.Profile = new UserProfile()
            {
                FirstName = this.FirstName,
                LastName = this.LastName,
                Location = this.Location,
                FamilySize = this.FamilySize,
                Gender = this.UserGender,
                Birthday = this.Birthday,
                DisplayName = this.NickName
            };
            this.IsBusy = true;
            var result = await DataService.UserRegister(user);
            this.IsBusy = false;
            // When registration returns false, nothing more happens here and the form stays open.
            if (result)
            {
                try
                {
                    // The modal is popped without animation before the alert, so the confirmation
                    // appears on the page underneath.
                    await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                catch { }
                await DialogHelper.AlertAsync(AppResources.MessageAccountCreated, AppResources.MessageInfoTitle, Xamarin.Forms.Application.Current.MainPage.Navigation);
            }
        }, o =>
        {
            // Each required field must be non-empty; gender, family size, birthday and location
            // are not checked.
            if (string.IsNullOrEmpty(this.FirstName))
                return false;
            if (string.IsNullOrEmpty(this.LastName))
                return false;
            if (string.IsNullOrEmpty(this.NickName))
                return false;
            if (string.IsNullOrEmpty(this.Email))
                return false;
            // A five-character password such as "12345" fails here; six or more characters pass.
            if (string.IsNullOrEmpty(this.Password) || this.Password.Length < 6)
                return false;
            if (string.IsNullOrEmpty(this.ConfirmPassword))
                return false;
            if (this.Password != this.ConfirmPassword)
                return false;
            return true;
        }));

        /// <summary>
        /// Returns false for a null or empty address; otherwise it reports whether the whole string
        /// matches the pattern.
        /// </summary>
        bool ValidateEmail(string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
                return false;
            // The local part is either quoted or built from letters, digits and listed symbols
            // without consecutive dots; the domain is either a bracketed dotted-number literal or
            // dot-separated labels. No IgnoreCase is passed, so the first and last characters
            // before @ must be lowercase letters or digits.
            var pattern = @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
            @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
            return Regex.Match(emailAddress, pattern).Success;
        }
    }
}
