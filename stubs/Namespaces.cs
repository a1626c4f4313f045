// Stand-in for namespaces that scripts only import (DOTween, EasyObjectPool, SocialPlatforms, the studio's UI spaces): one placeholder type each so the usings resolve.
namespace DG.Tweening { static class Placeholder {} }
namespace MarchingBytes { static class Placeholder {} }
namespace SocialPlatforms { static class Placeholder {} }
namespace ScoreSpace { static class Placeholder {} }
namespace InGameUISpace { static class Placeholder {} }
namespace DramaSpace { static class Placeholder {} }
