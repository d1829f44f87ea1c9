// Stand-in for the game's Spine bindings (sts2.dll): each wraps a Spine object of the engine and
// forwards through Call, giving null where the Spine object gives none. Not the game.
using Godot;

namespace MegaCrit.Sts2.Core.Bindings.MegaSpine;

public abstract class MegaSpineBinding
{
    protected MegaSpineBinding(GodotObject? boundObject) => BoundObject = boundObject!;

    public GodotObject BoundObject { get; }

    protected GodotObject? CallObject(string method, params Variant[] args) => BoundObject.Call(method, args).AsGodotObject();
}

public class MegaSprite : MegaSpineBinding
{
    public MegaSprite(GodotObject? boundObject) : base(boundObject) { }

    public MegaSkeleton? GetSkeleton() => CallObject("get_skeleton") is { } o ? new MegaSkeleton(o) : null;
    public MegaAnimationState? GetAnimationState() => CallObject("get_animation_state") is { } o ? new MegaAnimationState(o) : null;
    public void SetSkeletonDataRes(MegaSkeletonDataResource skeletonDataRes) => BoundObject.Call("set_skeleton_data_res", skeletonDataRes.BoundObject);
}

public class MegaSkeletonDataResource : MegaSpineBinding
{
    public MegaSkeletonDataResource(GodotObject? boundObject) : base(boundObject) { }
}

public class MegaSkeleton : MegaSpineBinding
{
    public MegaSkeleton(GodotObject? boundObject) : base(boundObject) { }

    public MegaSkeletonData? GetData() => CallObject("get_data") is { } o ? new MegaSkeletonData(o) : null;
    public MegaBone? FindBone(string boneName) => CallObject("find_bone", boneName) is { } o ? new MegaBone(o) : null;
}

public class MegaSkeletonData : MegaSpineBinding
{
    public MegaSkeletonData(GodotObject? boundObject) : base(boundObject) { }

    public MegaAnimation? FindAnimation(string name) => CallObject("find_animation", name) is { } o ? new MegaAnimation(o) : null;
    public IReadOnlyList<GodotObject>? GetAnimations() => BoundObject.Call("get_animations").As<IReadOnlyList<GodotObject>?>();
}

public class MegaAnimationState : MegaSpineBinding
{
    public MegaAnimationState(GodotObject? boundObject) : base(boundObject) { }

    public MegaTrackEntry? GetCurrent(int track) => CallObject("get_current", track) is { } o ? new MegaTrackEntry(o) : null;
    public MegaTrackEntry? SetAnimation(string name, bool loop, int track) =>
        CallObject("set_animation", name, loop, track) is { } o ? new MegaTrackEntry(o) : null;
}

public class MegaTrackEntry : MegaSpineBinding
{
    public MegaTrackEntry(GodotObject? boundObject) : base(boundObject) { }

    public MegaAnimation? GetAnimation() => CallObject("get_animation") is { } o ? new MegaAnimation(o) : null;
}

public class MegaAnimation : MegaSpineBinding
{
    public MegaAnimation(GodotObject? boundObject) : base(boundObject) { }

    public string GetName() => BoundObject.Call("get_name").AsString();
}

public class MegaBone : MegaSpineBinding
{
    public MegaBone(GodotObject? boundObject) : base(boundObject) { }
}
