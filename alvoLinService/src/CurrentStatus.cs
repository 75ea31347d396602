/*
 * Internal status with three explicitly numbered values: On, Off and Pending.
 */
namespace alvoLinService
{
    internal enum CurrentStatus
    {
        On = 0,
        Off = 1,
        Pending = 2,
    }
}
