/*
 * Drives Spine animations on a background scene from left clicks on its touch boxes. After a
 * deferred registration, each node added to the scene tree is checked. A Control named Touch_Box_*
 * gets handlers that loop a per-box animation while held. A Control holding both SpineSprite and
 * Touch_Box_01 plays Intro when it becomes ready or visible. Intro playback and the touch handlers
 * share _blockedRootIds, which keeps presses on a root's boxes ignored until 2.5 seconds after its
 * latest Intro started.
 */
using Godot;
using System;
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

namespace Mesugaki.Core
{
    public static class GlobalTouchHook
    {
        public static void Initialize()
        {
            // Registration runs on a later idle step rather than inside Initialize; if no
            // SceneTree exists by then, no hook is installed.
            Callable.From(RegisterHook).CallDeferred();
        }

        private static void RegisterHook()
        {
            SceneTree tree = Engine.GetMainLoop() as SceneTree;
            if (tree != null)
            {
                tree.NodeAdded += OnNodeAdded;
            }
        }

        /// <summary>
        /// Added to the 0.5 second margin in PlayIntroAnimation, this gives a 2.5 second input
        /// block per Intro.
        /// </summary>
        const float IntroDurationSeconds = 2.0f;

        /// <summary>
        /// 인트로 애니메이션 중일 때 입력을 차단하기 위한 상태 추적.
        /// 루트 Control의 InstanceId를 키로 사용.
        /// </summary>
        private static readonly Dictionary<ulong, int> _blockedRootIds = new Dictionary<ulong, int>();

        /// <summary>
        /// A node matching both branches is treated only as a touch box, because the name check
        /// comes first.
        /// </summary>
        private static void OnNodeAdded(Node node)
        {
            // Any other suffix, such as Touch_Box_04, keeps Idle as its hold animation.
            if (node is Control box && box.Name.ToString().StartsWith("Touch_Box_"))
            {
                string clickAnim = "Idle";
                // 각 터치 박스(몸, 발, 머리)별 클릭 모션 매핑
                if (box.Name == "Touch_Box_01") clickAnim = "Touch_Body";
                else if (box.Name == "Touch_Box_02") clickAnim = "Touch_Foot";
                else if (box.Name == "Touch_Box_03") clickAnim = "Touch_Head";
                
                AttachLogic(box, clickAnim);
            }
            else if (node is Control root && root.HasNode("SpineSprite") && root.HasNode("Touch_Box_01"))
            {
                GD.Print("[Mesugaki Mod] 리젠트 배경이 화면에 나타난 것을 감지했습니다!");
                // Either signal can start an Intro, and each start adds one count to the block, so
                // repeated triggers overlap safely.
                node.Connect(
                    Node.SignalName.Ready,
                    Callable.From(() =>
                    {
                        PlayIntroAnimation(node);
                    })
                );
                
                // 혹시 모를 Visibility 토글에도 대응
                node.Connect(
                    CanvasItem.SignalName.VisibilityChanged,
                    Callable.From(() =>
                    {
                        // Hiding the root does not replay Intro; only turning visible does.
                        if (node is CanvasItem ci && ci.Visible)
                        {
                            PlayIntroAnimation(node);
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Spine 인트로 애니메이션 재생 + 일정 시간 동안 터치 입력 차단.
        /// </summary>
        private static void PlayIntroAnimation(Node rootNode)
        {
            // Without a SpineSprite child nothing plays and input is not blocked.
            Node spineSprite = rootNode.GetNodeOrNull("SpineSprite");
            if (spineSprite == null) return;

            var megaSprite = new MegaSprite(spineSprite);
            var animState = megaSprite.GetAnimationState();
            if (animState != null)
            {
                GD.Print("[Mesugaki Mod] Intro 애니메이션 재생 명령 하달! (입력 차단 시작)");
                ulong rootId = rootNode.GetInstanceId();
                // Counted per intro, so the root stays blocked until the timer of its last intro ends.
                _blockedRootIds[rootId] = _blockedRootIds.GetValueOrDefault(rootId) + 1;
                
                animState.SetAnimation("Intro", false);
                animState.AddAnimation("Idle", 0.0f, true);

                // 인트로 길이 + 여유를 둬서 완전히 끝난 뒤 입력 허용
                float blockDuration = IntroDurationSeconds + 0.5f;
                GD.Print($"[Mesugaki Mod] {blockDuration:F2}s 후 입력 허용 예정");

                SceneTree tree = Engine.GetMainLoop() as SceneTree;
                if (tree != null)
                {
                    var timer = tree.CreateTimer(blockDuration);
                    timer.Connect(Timer.SignalName.Timeout, Callable.From(() =>
                    {
                        // Example: Intros started at 0 s and 1 s raise the count to 2. The 2.5 s
                        // timer lowers it to 1 and returns, and the 3.5 s timer removes the key.
                        if (--_blockedRootIds[rootId] > 0) return;
                        _blockedRootIds.Remove(rootId);
                        GD.Print("[Mesugaki Mod] Intro 종료 딜레이 완료 — 입력 허용!");
                    }));
                }
            }
        }

        /// <summary>
        /// isHolding belongs to this box and is shared by both handlers, so each box tracks its own
        /// hold.
        /// </summary>
        private static void AttachLogic(Control box, string clickAnim)
        {
            bool isHolding = false;

            box.GuiInput += (@event) =>
            {
                // Only the left button is handled; other buttons leave the animation unchanged.
                if (@event is InputEventMouseButton mouse && mouse.ButtonIndex == MouseButton.Left)
                {
                    // 부모 노드(Control_Regent)를 찾기
                    Node parentRoot = box.GetParentOrNull<Node>();
                    if (parentRoot == null) return;

                    // Intro 애니메이션 재생 중이면 모든 터치 입력 차단
                    if (_blockedRootIds.ContainsKey(parentRoot.GetInstanceId()))
                    {
                        // Presses and releases are both dropped here, so a release during Intro
                        // leaves isHolding set until the cursor leaves the box.
                        GD.Print("[Mesugaki Mod] Intro 재생 중 — 터치 입력 차단됨.");
                        return;
                    }

                    Node spineSprite = parentRoot.GetNodeOrNull("SpineSprite");
                    if (spineSprite == null) return;

                    var megaSprite = new MegaSprite(spineSprite);
                    var animState = megaSprite.GetAnimationState();
                    if (animState == null) return;

                    // A release only restores Idle if this box saw the press, so stray releases do
                    // not interrupt other animations.
                    if (mouse.Pressed)
                    {
                        isHolding = true;
                        animState.SetAnimation(clickAnim, true); 
                    }
                    else if (isHolding)
                    {
                        isHolding = false;
                        animState.SetAnimation("Idle", true);
                    }
                }
            };

            // Leaving the box mid-hold ends the hold and loops Idle before the button is released.
            box.MouseExited += () =>
            {
                if (isHolding)
                {
                    isHolding = false;
                    Node parentRoot = box.GetParentOrNull<Node>();
                    if (parentRoot == null) return;
                    Node spineSprite = parentRoot.GetNodeOrNull("SpineSprite");
                    if (spineSprite == null) return;

                    var megaSprite = new MegaSprite(spineSprite);
                    var animState = megaSprite.GetAnimationState();
                    animState?.SetAnimation("Idle", true);
                }
            };
        }
    }
}
