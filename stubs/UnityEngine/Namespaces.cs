// Stand-in for UnityEngine.AI and UnityEngine.SocialPlatforms(.Impl): namespaces the code imports but uses nothing from, so each holds one type.
namespace UnityEngine.AI { public class NavMeshAgent : Behaviour { } }
namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
namespace UnityEngine.SocialPlatforms.Impl { public class LocalUser : SocialPlatforms.ILocalUser { } }
