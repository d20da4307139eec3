// Stand-in for the Unity UI package (input modules, BaseRaycaster): written for this project, not Unity's code.
// BaseInputModule, StandaloneInputModule. The input modules are plain components: the stand-in EventSystem does the pointer
// processing itself (see EventSystem.cs), whether or not a module is present.

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public abstract class PointerInputModule : BaseInputModule
    {
    }

    public class StandaloneInputModule : PointerInputModule
    {
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }
}
