/*
 * An abstract base class with no members, so derived classes inherit nothing from it.
 */
namespace BikeGuard.Services
{
    public abstract class ModelServiceBase
    {
    }
}
