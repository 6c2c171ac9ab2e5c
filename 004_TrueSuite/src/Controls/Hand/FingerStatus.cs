/*
 * Names four enrollment states of a finger, two of them in progress.
 */
namespace TrueSuite.Controls.Hand
{
    public enum FingerStatus
    {
        FingerUnenrolled,
        FingerEnrolling,
        FingerEnrolled,
        FingerDeleting,
    }
}
