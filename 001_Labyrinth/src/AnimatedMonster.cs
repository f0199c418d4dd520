/*
 * Drives a skinned, animated monster that walks the dungeon's blocks and chases and bites the
 * player. Spawn loads the model and the clip names into animList. SetState maps each MonsterState
 * to an index in that list and restarts the animation only when the state changes. Each Update
 * advances the animation and either bites, when attacking and within 2 units of the listener, or
 * steers along walls. It then reruns the line-of-sight test, turns toward the player and sets the
 * speed before the base class moves it. Draw places the model at the current yaw and lights it
 * with a point light that fades with camera distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;
using Labyrinth.BloxEngine.Core;

/// <summary>
/// Spawn must run before SetState, Update or Draw, because it creates model, animator and animList
/// and sets m_dungeon; the constructor only stores the screen and content manager.
/// </summary>
public sealed class AnimatedMonster : PlayerCharacter
{
    public SkinnedModel model;
    public AnimationController animator;

    private Random random = new Random();

    /// <summary>
    /// Clip names in the order SetState indexes them; no state in SetState selects index 0.
    /// </summary>
    private List<string> animList;
    public int clipIndex;

    private WorldManager m_dungeon;
    private WorldScreen m_screen;
    private ContentManager content;
    private MonsterState state;
    private Vector3 viewVector;

    private int hp;
    private bool attacking;
    /// <summary>
    /// Updates left before the monster may snap its yaw toward the player again; each wall hit sets
    /// it to 20.
    /// </summary>
    private int hitFrames;
    private int biteFrames;
    private int painframes;

    public AnimatedMonster(WorldScreen screen, ContentManager content)
    {
        m_screen = screen;
        this.content = content;
    }

    public override int GetHealth()
    {
        return hp;
    }

    /// <summary>
    /// Stores value as the health that GetHealth returns; it does not touch the MonsterState
    /// overload below.
    /// </summary>
    public override void SetState(int value)
    {
        hp = value;
    }

    public override float GetSpeed()
    {
        return speed;
    }

    public override void SetSpeed(float value)
    {
        speed = value;
    }

    public override float GetYaw()
    {
        return yaw;
    }

    public override void SetYaw(float value)
    {
        yaw = value;
    }

    public override float GetPitch()
    {
        return pitch;
    }

    public override void SetPitch(float value)
    {
        pitch = value;
    }

    public MonsterState GetState()
    {
        return state;
    }

    /// <summary>
    /// Update calls this every frame, so the early return keeps the current clip from restarting
    /// each time. A state not listed in the switch keeps the old clipIndex and restarts that clip.
    /// </summary>
    public void SetState(MonsterState value)
    {
        if (state == value) return;

        state = value;

        switch (state)
        {
            case MonsterState.Idle:
                {
                    clipIndex = 3;
                }
                break;
            case MonsterState.Moving:
                {
                    clipIndex = 1;
                }
                break;
            case MonsterState.Attacking:
                {
                    clipIndex = 2;
                }
                break;
            case MonsterState.Human:
                {
                    clipIndex = 4;
                }
                break;
            case MonsterState.Hurt:
                {
                    clipIndex = 5;
                }
                break;
        }

        animator.StartClip(model.AnimationClips[animList[clipIndex]]);
    }

    public override void Enter(WorldManager world)
    {
    }

    public override void Spawn(WorldManager world, Vector3 position)
    {
        m_dungeon = world;
        this.position = position;
        yaw = 0f;

        animList = new List<string>();
        // The order here fixes the clip indices used by SetState, so reordering or inserting
        // entries changes which clip each state plays.
        animList.Add(StringDecoder.DecodeString(388776965));
        animList.Add(StringDecoder.DecodeString(388777202));
        animList.Add(StringDecoder.DecodeString(388777215));
        animList.Add(StringDecoder.DecodeString(388777189));
        animList.Add(StringDecoder.DecodeString(388777168));
        animList.Add(StringDecoder.DecodeString(388777153));

        model = content.Load<SkinnedModel>(StringDecoder.DecodeString(388777138));
        animator = new AnimationController(model.SkeletonBones);
        // Starts the same clip as animList[3], the Idle clip, without setting state.
        animator.StartClip(model.AnimationClips[StringDecoder.DecodeString(388777189)]);

        moveSpeed = 0.45f;
        stepHeight = 0.5f;

        base.Spawn(world, position);
    }

    public override void Update(GameTime gameTime, IAudioListenerProvider player)
    {
        animator.Update(gameTime.ElapsedGameTime, Matrix.Identity);

        // Vector3.Forward is (0,0,-1), so at yaw 0 the monster faces -Z; ahead is the point one
        // unit along this vector and is the cell probed for walls.
        viewVector = Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(yaw));
        Vector3 ahead = GetPosition() + viewVector; // Move the view vector in front of the monster

        if (hitFrames > 0) hitFrames -= 1; // If recently hit, reduce this

        float distanceFromPlayer = Vector3.Distance(GetPosition(), player.GetAudioListener().Position); // This is the distance from the monster and the player

        if (painframes > 0) painframes -= 1; // Reduce the painframes

        // attacking still holds the previous update's line-of-sight result here, so a bite needs
        // sight from the last update plus the listener within 2 units.
        if (attacking && distanceFromPlayer <= 2.0f)
        {
            // biteFrames starts at 0, so the first bite lands on the first update in range; after
            // that one lands every 31 updates.
            biteFrames -= 1;

            if (biteFrames < 0)
            {
                // The bite plays the Human clip, stops forward motion and lowers sanity by
                // random.Next(30), that is 0 to 29.
                SetState(MonsterState.Human);

                forwardInput = 0;
                m_screen.LowerSanity(random.Next(30));

                // painframes limits the pain sound to once per 60 updates, while bites can land
                // every 31.
                if (painframes == 0)
                {
                    ContentLoader.SoundEffectLibrary.Play3DSound(StringDecoder.DecodeString(388777125), GetAudioEmitter(), player.GetAudioListener());
                    painframes = 60;
                }

                biteFrames = 30;
            }
        }
        else
        {
            biteFrames = 0;

            Block blockAtPosition = m_dungeon.GetBlock(ahead.X, ahead.Y, ahead.Z);

            // A solid cell one unit ahead, or isBlocked, counts as hitting a wall.
            if (blockAtPosition.Solid || isBlocked) // We've hit a wall
            {
                // This blocks the snap toward the player for 20 updates, so the turn away from the
                // wall is not undone on the next frame.
                hitFrames = 20;

                SetState(attacking ? MonsterState.Attacking : MonsterState.Moving);

                Vector3 right = GetPosition() + Sideways();
                Vector3 left = GetPosition() - Sideways();

                // Even or odd decides whether the right or the left side is probed first, so
                // the monster does not always turn the same way.
                int roll = random.Next(0, 100);

                if (roll % 2 == 0)
                {
                    Block rightBlock = m_dungeon.GetBlock(right.X, right.Y, right.Z);

                    // An open side turns the monster by a random 0 to 5 degrees: yaw falls when
                    // the right probe is open and rises when the left one is.
                    if (rightBlock.Solid == false) yaw -= MathHelper.ToRadians((float)random.NextDouble() * 5); // Move away from wall
                    else
                    {
                        Block leftBlock = m_dungeon.GetBlock(left.X, left.Y, left.Z);

                        if (leftBlock.Solid == false) yaw += MathHelper.ToRadians((float)random.NextDouble() * 5); // Move away from wall
                        else yaw += MathHelper.ToRadians((float)random.NextDouble() - 5); // Move away from wall
                    }
                }
                else
                {
                    Block leftBlock = m_dungeon.GetBlock(left.X, left.Y, left.Z);

                    if (leftBlock.Solid == false) yaw += MathHelper.ToRadians((float)random.NextDouble() * 5); // Move away from wall
                    else
                    {
                        Block rightBlock = m_dungeon.GetBlock(right.X, right.Y, right.Z);

                        if (rightBlock.Solid == false) yaw -= MathHelper.ToRadians((float)random.NextDouble() * 5); // Move away from wall
                        else yaw += MathHelper.ToRadians((float)random.NextDouble() - 5); // Move away from wall
                    }
                }
            }
            else
            {
                SetState(attacking ? MonsterState.Attacking : MonsterState.Moving);
                forwardInput = 1;
            }
        }

        // Check if there's a wall between me and the player

        attacking = m_dungeon.CanSeeThisPosition(GetPosition(), viewVector, player.GetAudioListener().Position, 1000.0f);

        // The snap only happens outside the 20-update window after a wall hit, and only when yaw
        // differs from the heading by more than 0.1 radians.
        if (attacking && hitFrames == 0)
        {
            Vector3 direction = player.GetAudioListener().Position - position;
            direction.Normalize();

            float yawToPlayer = ComputeHeading(direction);

            if (Math.Abs(yaw - yawToPlayer) > 0.1f) yaw = yawToPlayer;
        }

        moveSpeed = attacking ? 1.25f : 0.45f;

        base.Update(gameTime, player);
    }

    /// <summary>
    /// Returns the yaw at which the view vector built in Update points along direction. Example:
    /// (0,0,-1) gives flat (0,1), atan2 gives π/2, minus π/2 gives 0; (1,0,0) gives flat (1,0),
    /// atan2 0, heading -π/2.
    /// </summary>
    public float ComputeHeading(Vector3 direction)
    {
        Vector2 flat = new Vector2(direction.X, direction.Z * -1f);
        float heading = (float)Math.Atan2(flat.Y, flat.X);
        heading += -MathHelper.ToRadians(90f);
        return heading;
    }

    public override void Draw(GraphicsDevice device)
    {
        // Scale and the -30 degree tilt about Z are applied before yaw and translation, so the
        // model turns about its own origin.
        model.World = Matrix.CreateScale(0.005f) * Matrix.CreateRotationZ(MathHelper.ToRadians(-30)) * Matrix.CreateRotationY(yaw) * Matrix.CreateTranslation(position);
        model.View = SharedHandles.primaryHandle.GetView();
        model.Projection = SharedHandles.primaryHandle.GetProjection();
        model.BoneTransforms = animator.SkinnedBoneTransforms;
        model.DiffuseColor = new Vector3(0.8f);
        model.SpecularColor = new Vector3(0.1f);
        model.SpecularPower = 8;

        model.AmbientLightColor = new Vector3(0.0f);
        model.LightEnabled = true;
        model.EnabledLights = EnabledLights.One;

        // Light strength is 1/(camera distance - 1.5), floored at 0.01: at distance 3.5 each
        // channel is 0.5, and within 1.51 units it is 100.
        float distance = Math.Max(0.01f, Vector3.Distance(SharedHandles.primaryHandle.GetPosition(), GetPosition()) - 1.5f);

        if (distance == 0.0f) distance = 0.01f;

        model.PointLights[0].Color = new Vector3(1.0f, 1.0f, 1.0f) / distance;
        model.PointLights[0].Position = GetPosition() + viewVector;

        model.Draw();
    }
}
