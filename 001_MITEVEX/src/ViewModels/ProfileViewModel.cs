/*
 * Exposes the logged-in user and a theme colour to the profile screen. Both are read once in the
 * constructor, so a later change to LoggedUser.user shows only if User is set again.
 */
using MITEVEX.Services;
using MITEVEX.Models;
using Xamarin.Forms;
using MITEVEX.ViewModels;
using MITEVEX.ViewModels.Components;

namespace MITEVEX.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        private readonly IAppColorService _colorService;

        public ProfileViewModel(IAppColorService colorService)
        {
            _colorService = colorService;

            User = LoggedUser.user;

            keyColor = colorService.GetColor("blueThemeColor");
        }

        User user;

        public User User
        {
            get => user;
            set
            {
                // Only a different reference reaches SetValue; assigning the same user does
                // nothing.
                if (user != value)
                {
                    SetValue(ref user, value);
                }
            }
        }

        Color keyColor;

        public Color KeyColor
        {
            get => keyColor;
            set => SetValue(ref keyColor, value);
        }
    }
}
