/*
 * Declares a service contract with members for initialization, updating and disposal.
 */
namespace FrostweepGames.Plugins.Core
{
    public interface IService
    {
        void Init();
        void Update();
        void Dispose();
    }
}
