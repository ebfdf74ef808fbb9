/*
 * Backs the account screen: it copies the signed-in user's stored profile into editable
 * properties, lets the user pick a new photo, and saves changes, a new password or the account's
 * deletion through DataService. Each editable setter calls ChangeCanExecute on the update command,
 * whose can-execute check compares the edited values with Settings.Current.User.Profile. Saving
 * first uploads a picked photo, then sends a rebuilt profile, then the password. Any failure along
 * the way is gathered in one errors flag, which is checked before the confirmation dialog is
 * shown.
 */
using EvleDor.Helpers;
using EvleDor.Resx;
using MvvmHelpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings.Abstractions;
using System;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;

namespace EvleDor
{
    public class MyAccountViewModel : ViewModelBase
    {
        ImageSource _profileImage;
        Command _updateCommand;
        Command _pickImageCommand;
        Command _deleteAccountCommand;

        /// <summary>
        /// _filePath and _image hold the last picked photo's path and bytes until UpdateCommand
        /// uploads them.
        /// </summary>
        string _filePath;
        Byte[] _image;

        string _firstName;
        string _lastName;
        string _nickName;

        string _email;
        string _password;
        string _confirmPassword;

        int _familySize;
        DateTime _birthDay;
        string _location;
        string _name = "";

        public MyAccountViewModel()
        {
            Title = AppResources.MyAccountTitle;
            Init();
        }

        /// <summary>
        /// Writes the backing fields directly, so no change notifications fire; this runs from the
        /// constructor, before any binding exists.
        /// </summary>
        private void Init()
        {
            // If any lookup throws, for example because there is no user or profile, the empty
            // catch leaves the remaining fields at their defaults.
            try
            {
                // A picture URL is used only when it is non-empty and parses as an absolute URI.
                // Otherwise a bundled icon is chosen by gender, with the unselected male icon for
                // any other gender value.
                bool result = Uri.TryCreate(Settings.Current.User.Profile.ProfilePicture, UriKind.Absolute, out var uri);
                if (!string.IsNullOrEmpty(Settings.Current.User.Profile.ProfilePicture) && result)
                {
                    _profileImage = new UriImageSource()
                    {
                        CachingEnabled = true,
                        Uri = uri
                    };
                }
                else if (Settings.Current.User.Profile.Gender == Gender.Male)
                {
                    _profileImage = ImageSource.FromFile("ic_male_selected");
                }
                else if (Settings.Current.User.Profile.Gender == Gender.Female)
                {
                    _profileImage = ImageSource.FromFile("ic_female_selected");
                }
                else
                {
                    _profileImage = ImageSource.FromFile("ic_male_unselected");
                }

                _email = Settings.Current.User.Email;

                _firstName = Settings.Current.User.Profile.FirstName;
                _lastName = Settings.Current.User.Profile.LastName;
                _location = Settings.Current.User.Profile.Location;
                _familySize = Settings.Current.User.Profile.FamilySize;
                _birthDay = Settings.Current.User.Profile.Birthday;
                _nickName = Settings.Current.User.Profile.DisplayName;
            }
            catch { }
        }

        public ImageSource ProfileImage
        {
            get { return _profileImage; }
            set
            {
                if (SetProperty(ref _profileImage, value))
                {
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }

        public ICommand DeleteAccountCommand => _deleteAccountCommand ??
            (_deleteAccountCommand = new Command(async (o) =>
            {
                // Nothing happens unless the user confirms. Logout is broadcast only when
                // DeleteAccount returns true, and IsBusy is cleared once it returns either way.
                bool result = await DialogHelper.ShowAsync(AppResources.MessageDeleteAccount, AppResources.TitleDeleteAccount, Application.Current.MainPage.Navigation);
                if (result)
                {
                    IsBusy = true;
                    var toLogout = await DataService.DeleteAccount();
                    IsBusy = false;

                    if (toLogout)
                    {
                        MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Logout);
                    }
                }
            }));


        public ICommand UpdateCommand => _updateCommand ??
            (_updateCommand = new Command(async (o) =>
            {
                // When offline, the save stops here with an alert, before IsBusy is set.
                if (!Settings.Current.IsConnected)
                {
                    await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Application.Current.MainPage.Navigation);
                    return;
                }

                IsBusy = true;
                string imageURL = null;

                // Only a picked, not yet uploaded photo is a StreamImageSource; images loaded from
                // a URL or a bundled file skip the upload.
                if (ProfileImage is StreamImageSource)
                {
                    var imgResult = await DataService.UploadImage(_image, _filePath);
                    imageURL = imgResult;
                }

                if (!string.IsNullOrEmpty(imageURL))
                {
                    // Replacing the stream image with the uploaded URL is what clears the errors
                    // check below. If the upload gave no URL, the stream image stays and errors
                    // becomes true.
                    ProfileImage = ImageSource.FromUri(new Uri(imageURL));
                }

                // A picked photo still held as a stream was not uploaded.
                bool errors = ProfileImage is StreamImageSource;

                // The profile is sent only when a photo was uploaded or an editable field differs
                // from the stored profile; a password-only change skips it.
                if (!string.IsNullOrEmpty(imageURL) ||
                    Birthday != Settings.Current.User.Profile.Birthday ||
                    Location != Settings.Current.User.Profile.Location ||
                    FirstName != Settings.Current.User.Profile.FirstName ||
                    LastName != Settings.Current.User.Profile.LastName ||
                    FamilySize != Settings.Current.User.Profile.FamilySize ||
                    NickName != Settings.Current.User.Profile.DisplayName)
                {
                    // Fields this screen does not edit are copied from the stored profile so they
                    // are sent unchanged. The picture keeps the stored URL unless a new one was
                    // uploaded.
                    UserProfile myProfile = new UserProfile() {
                        Birthday = Birthday,
                        Location = Location,
                        FirstName = FirstName,
                        LastName = LastName,
                        FamilySize = FamilySize,
                        DisplayName = NickName,
                        ProfilePicture = imageURL != null ? imageURL : Settings.Current.User.Profile.ProfilePicture,
                        City = Settings.Current.User.Profile.City,
                        Country = Settings.Current.User.Profile.Country,
                        Gender = Settings.Current.User.Profile.Gender,
                        Machine_SN = Settings.Current.User.Profile.Machine_SN,
                        PhoneNumber = Settings.Current.User.Profile.PhoneNumber,
                        Product = Settings.Current.User.Profile.Product,
                        UserId = Settings.Current.User.Profile.UserId,
                    };

                    var updateResult = await DataService.UserUpdateProfile(myProfile);

                    if (updateResult)
                    {
                        // Assigning User back to itself runs the User setter again after its
                        // Profile was replaced, so that setter acts on the new profile.
                        Settings.Current.User.Profile = myProfile;
                        Settings.Current.User = Settings.Current.User;
                    }
                    else
                    {
                        errors = true;
                    }
                }

                // The password is changed independently of the profile, so the profile can be
                // saved while the password change fails, or the reverse; either failure only sets
                // errors.
                if (!string.IsNullOrEmpty(Password))
                {
                    var credentialsResult = await DataService.UserChangePassword(Password);
                    if (!credentialsResult)
                    {
                        errors = true;
                    }
                }

                IsBusy = false;

                // On any error no dialog is shown and the password fields are kept. On success
                // they are cleared, which also re-runs the can-execute check through their
                // setters.
                if (!errors)
                {
                    if (!string.IsNullOrEmpty(Password))
                    {
                        Password = null;
                        ConfirmPassword = null;
                    }

                    await DialogHelper.AlertAsync(AppResources.MessageProfileUpdated, AppResources.MessageInfoTitle, Application.Current.MainPage.Navigation);
                }
            }, (o) =>
            {
                // A new password blocks saving until it has at least 6 characters and equals the
                // confirmation; then any differing profile field enables saving.
                if (!string.IsNullOrEmpty(Password) && (Password.Length < 6 || Password != ConfirmPassword))
                    return false;
                // Example: with Password empty and only LastName edited, the first test passes,
                // the LastName test returns true and saving is enabled.
                if (FirstName != Settings.Current.User.Profile.FirstName)
                    return true;
                if (LastName != Settings.Current.User.Profile.LastName)
                    return true;
                if (Location != Settings.Current.User.Profile.Location)
                    return true;
                if (FamilySize != Settings.Current.User.Profile.FamilySize)
                    return true;
                if (Birthday != Settings.Current.User.Profile.Birthday)
                    return true;
                if (NickName != Settings.Current.User.Profile.DisplayName)
                    return true;
                // A new password, valid by the check above, enables saving on its own.
                if (!string.IsNullOrEmpty(Password))
                    return true;
                // This is reached only with an empty Password. Any non-empty confirmation then
                // fails one of the two tests, because a confirmation of 6 or more characters never
                // equals the empty password, so saving stays disabled.
                if (!string.IsNullOrEmpty(ConfirmPassword))
                {
                    if (ConfirmPassword.Length < 6)
                        return false;
                    if (Password != ConfirmPassword)
                        return false;
                }
                // A picked photo counts as a change even when no text field differs.
                if (ProfileImage != null && ProfileImage is StreamImageSource)
                    return true;

                return false;
            }));

        public ICommand PickImageCommand => _pickImageCommand ??
            (_pickImageCommand = new Command(async (o) =>
            {
                // A null result leaves the current photo and fields untouched.
                var photo = await CrossMedia.Current.PickPhotoAsync();
                if (photo != null)
                {
                    _filePath = photo.Path;
                    try
                    {
                        // The platform IImageResizer scales the photo to 640 before it is shown.
                        // The stream factory wraps the stored bytes in a new MemoryStream on each
                        // call, so the image can be loaded more than once.
                        IImageResizer imageResizer = DependencyService.Get<IImageResizer>();
                        _image = imageResizer.ResizeImage(photo.Path, 640);
                        ProfileImage = ImageSource.FromStream(() =>
                        {
                            return new MemoryStream(_image);
                        });
                    }
                    catch
                    {
                        // When resizing throws, the unresized bytes are read into _image and
                        // ProfileImage is left as it was.
                        using var img = photo.GetStream();
                        _image = new byte[img.Length];
                        await img.ReadAsync(_image, 0, (int)img.Length);
                        img.Seek(0, SeekOrigin.Begin);
                    }
                }
            }, (o) => true));

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (SetProperty(ref _firstName, value))
                {
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }


        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (SetProperty(ref _lastName, value))
                {
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }

        public string NickName
        {
            get { return _nickName; }
            set
            {
                if (SetProperty(ref _nickName, value))
                {
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (SetProperty(ref _email, value))
                {
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gives one message at a time and checks length before match. With Password "abc" the
        /// too-short text shows whatever the confirmation holds; with "abcdef" and confirmation
        /// "abcdeg" the mismatch text shows.
        /// </summary>
        public string TextPasswordError
        {
            get
            {
                if (string.IsNullOrEmpty(Password))
                    return null;
                if (Password.Length < 6)
                    return AppResources.MessageErrorPasswordTooShort;
                if (Password != ConfirmPassword)
                    return AppResources.MessageErrorPasswordDontMatch;
                return null;
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                // Both password setters raise TextPasswordError, since the message depends on the
                // pair and must update when either side changes.
                if (SetProperty(ref _password, value))
                {
                    _updateCommand?.ChangeCanExecute();
                    OnPropertyChanged(nameof(TextPasswordError));
                }
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (SetProperty(ref _confirmPassword, value))
                {
                    _updateCommand?.ChangeCanExecute();
                    OnPropertyChanged(nameof(TextPasswordError));
                }
            }
        }

        public int FamilySize
        {
            get { return _familySize; }
            set
            {
                if (SetProperty(ref _familySize, value))
                {
                    OnPropertyChanged(nameof(FamilyText));
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Zero stands for an unset size: 0 shows the placeholder, 4 shows "4".
        /// </summary>
        public string FamilyText => _familySize == 0 ? AppResources.RegistrationPlaceholderFamilySize : _familySize.ToString();

        public DateTime Birthday
        {
            get { return _birthDay; }
            set
            {
                if (SetProperty(ref _birthDay, value))
                {
                    OnPropertyChanged(nameof(BirthdayText));
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// An unset birthday is DateTime's default value and shows the placeholder; any other date
        /// is formatted as a short date in the current culture.
        /// </summary>
        public string BirthdayText => _birthDay == default(DateTime) ? AppResources.RegistrationPlaceholderBirthdate : _birthDay.ToString("d");

        public string Location
        {
            get { return _location; }
            set
            {
                if (SetProperty(ref _location, value))
                {
                    _updateCommand?.ChangeCanExecute();
                }
            }
        }
    }
}
