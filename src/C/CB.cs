/*
 * Declares CB with one static read-only flag, NK, which stays false.
 */
namespace C
{
    public class CB
    {
        public static readonly bool NK;

        public CB()
        {
        }
    }
}
