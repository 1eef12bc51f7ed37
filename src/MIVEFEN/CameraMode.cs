/*
 * Two camera modes; unnumbered, so VR is 0 and Desktop 1.
 */
namespace MIVEFEN
{
    public enum CameraMode
    {
        VR,
        Desktop
    }
}
