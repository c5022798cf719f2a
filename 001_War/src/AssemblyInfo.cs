// The example program and the tests build scenes with the scripts' internal clip types
// (CameraShakeClip, TransformAnimationClip) as Unity's editor would.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Example")]
[assembly: InternalsVisibleTo("Tests")]
