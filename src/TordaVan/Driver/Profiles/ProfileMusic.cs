/*
 * Defines the Music profile, which sets only its name and no property dictionaries.
 */
namespace TordaVan.Driver.Profiles
{
    public class ProfileMusic : ProfileTemplate
    {
        public ProfileMusic() : base("Music")
        {
        }
    }
}
