namespace ControllerLib
{
    /// <summary>
    /// The service key under which the ControllerManager registers itself.
    /// </summary>
    public interface IControllerManager
    {
    }
}
