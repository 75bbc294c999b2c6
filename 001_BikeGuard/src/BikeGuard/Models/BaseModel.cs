/*
 * Empty abstract base class for models; it adds no members or behaviour.
 */
namespace BikeGuard.Models
{
    public abstract class BaseModel
    {
    }
}
