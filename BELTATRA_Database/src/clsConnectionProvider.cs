/*
 * Declares the empty public class clsConnectionProvider, which has no members.
 */
namespace beltatra_dms
{
    public class clsConnectionProvider
    {
    }
}
