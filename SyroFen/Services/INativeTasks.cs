/*
 * Runs a task chosen by string name, with an optional parameter defaulting to null.
 */
namespace SyroFen.Services
{
    public interface INativeTasks
    {
        void ExecuteTask(string task, object param = null);
    }
}
