// Stand-in for the copy-map player (SRCopyMapPlayer): the interface that CCopyMapManager implements
// and the scene entity service that it starts.
using System;

namespace SRCopyMapPlayer
{
    public interface ICopyMapManager
    {
        bool EnterCopyMap(string path, Action OnLoadFinish = null);

        void ExitCopyMap();
    }

    public static class SRSceneEntityService
    {
        public static void Init(object service) { }
    }
}
