/*
 * Brands served; AuthApiService sends the chosen name in the sign-in form.
 */
namespace VPN_Base.Utils
{
    public enum Brands
    {
        Welrefen,
        MelbeVio,
        GalteNor
    }
}
