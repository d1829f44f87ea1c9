// Stand-in for the game's nodes that the mod patches (sts2.dll); each declares its own _Ready.
// Not the game.
using Godot;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

namespace MegaCrit.Sts2.Core.Nodes.Combat
{
    public class NCreatureVisuals : Node2D
    {
        public MegaSprite? SpineBody { get; private set; }

        /// <summary>The SpineSprite child "Visuals" becomes SpineBody, playing idle_loop when its skeleton has it.</summary>
        public override void _Ready()
        {
            if (GetNodeOrNull<Node>("Visuals") is not { } visuals) return;
            SpineBody = new MegaSprite(visuals);
            if (SpineBody.GetSkeleton()?.GetData()?.FindAnimation("idle_loop") != null)
                SpineBody.GetAnimationState()?.SetAnimation("idle_loop", true, 0);
        }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Rooms
{
    public class NMerchantButton : Node2D
    {
        private Node? _merchantVisual;

        public override void _Ready() => _merchantVisual = GetNodeOrNull<Node>("%MerchantVisual");
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Screens.Shops
{
    public class NMerchantCharacter : Node2D
    {
        public override void _Ready() => PlayAnimation("relaxed_loop", true);

        /// <summary>Plays on the first child, the merchant's SpineSprite.</summary>
        public void PlayAnimation(string animName, bool loop) =>
            new MegaSprite(GetChild(0)).GetAnimationState()?.SetAnimation(animName, loop, 0);
    }

    /// <summary>A child of the merchant's SpineSprite.</summary>
    public class NMerchantHand : Node2D
    {
        private MegaSprite? _animController;
        private MegaBone? _bone;

        public override void _Ready()
        {
            _animController = new MegaSprite(GetParent());
            _bone = _animController.GetSkeleton()?.FindBone("rotate_me");
        }
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Screens.CharacterSelect
{
    public class NRegentCharacterSelectBg : Node2D
    {
        private Node? _spineSprite;

        public override void _Ready() => _spineSprite = GetNodeOrNull<Node>("SpineSprite");
    }
}

namespace MegaCrit.Sts2.Core.Nodes.Animation
{
    /// <summary>A child of a SpineSprite; plays its animation, looping, on it.</summary>
    public class NSpineAutoPlayer : Node
    {
        public string AnimationName { get; set; } = "idle_loop";

        public override void _Ready() => new MegaSprite(GetParent()).GetAnimationState()?.SetAnimation(AnimationName, true, 0);
    }
}
