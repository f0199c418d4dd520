/*
 * A character entity for a block world. It keeps its own position, velocity and facing, moves by
 * testing collision boxes against nearby blocks, and rebuilds the world matrices of a six-cube
 * figure every frame. Spawn must run before Update, because it sets the world, the position
 * history, the limb cubes and the audio objects that Update and the move methods use. Each Update
 * does these steps in order: record the position, handle a jump request, scan the blocks below the
 * feet for ground, apply gravity and try the horizontal move through TestMove, TryMove and
 * IsPositionFree. It then compares values with the previous frame to set the turn and input flags
 * and rebuilds the limb transforms. Footstep sounds use the shared emitter and the listener
 * fetched at the end of the previous Update.
 */
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using Labyrinth.BloxEngine.Core;

public class PlayerCharacter : Entity {
    protected WorldManager world;
    protected Vector3 lookTarget;
    /// <summary>
    /// A rolling window of positions. Update adds one entry per call and drops the oldest once 50
    /// are held, so the last entry is always the position at the start of the current Update.
    /// </summary>
    protected List<Vector3> positionHistory;
    protected Vector3 position;
    /// <summary>
    /// Only Y carries over between frames, through jump impulses and gravity. X and Z are zeroed
    /// after every Update's position step, so horizontal motion comes from TryMove writing the
    /// position directly.
    /// </summary>
    protected Vector3 velocity;
    protected float yaw;
    protected float speed;
    protected float pitch;
    /// <summary>
    /// Values saved at the end of each Update. The next Update compares against them to set
    /// hasTurned and hasInputChanged.
    /// </summary>
    protected float lastYaw;
    protected float lastSpeed;
    protected float lastPitch;
    protected bool isGrounded;
    protected bool hasInputChanged;
    protected bool hasTurned;
    protected bool isWalking;
    /// <summary>
    /// Advanced by 0.2 on each grounded move and reset to 0 in the air. bobOffset is derived from
    /// it.
    /// </summary>
    protected float walkPhase;
    protected float bobOffset;
    /// <summary>
    /// The sign picks forward or back along Direction. Update reads it every frame, and the setters
    /// below write it.
    /// </summary>
    protected int forwardInput;
    protected int sidewaysInput;
    protected bool isJumping;
    protected int lastForwardInput;
    protected int lastSidewaysInput;
    protected float fallSpeed;
    /// <summary>
    /// Set in the frame a jump impulse is applied and cleared at the start of the next Update, so
    /// it stays true for at most one frame.
    /// </summary>
    protected bool justLanded;
    protected bool isAscending;
    protected bool jumpRequested;
    private ColoredCube leftArm;
    private Matrix leftArmTransform;
    private ColoredCube rightArm;
    private Matrix rightArmTransform;
    private ColoredCube torso;
    private Matrix torsoTransform;
    private ColoredCube head;
    private Matrix headTransform;
    private ColoredCube leftLeg;
    private Matrix leftLegTransform;
    private ColoredCube rightLeg;
    private Matrix rightLegTransform;
    /// <summary>
    /// The phase of the limb swing. It grows by 0.07 in each Update where the position changed and
    /// drops to 0 when it did not.
    /// </summary>
    private float legSwing;
    private AudioEmitter audioEmitter;
    private AudioListener audioListener;
    public bool isAirborne;
    /// <summary>
    /// Counts Updates spent ascending while Y velocity is not negative. jumpStartTicks saves its
    /// value at the moment a jump starts.
    /// </summary>
    private int ascendTicks;
    private int jumpStartTicks;
    protected bool isBlocked;
    protected bool isEnabled = true;
    /// <summary>
    /// Returned by GetState and GetHealth until SetState is called. Starts at -1.
    /// </summary>
    private int state = -1;
    /// <summary>
    /// Multiplies the per-second horizontal step in TryMove. 1 gives 1.5 units per second.
    /// </summary>
    protected float moveSpeed = 1f;
    protected float stepHeight = 0.3f;
    /// <summary>
    /// Where the last footstep sound played. A new one plays only once the character has moved more
    /// than 1 unit from here.
    /// </summary>
    private Vector3 lastFootstepPosition = Vector3.Zero;

    public override int GetState() {
        return state;
    }

    public override void SetState(int value) {
        state = value;
    }

    /// <summary>
    /// The state number doubles as health, as SetState(int) sets it.
    /// </summary>
    public virtual int GetHealth() {
        return state;
    }

    public override Vector3 GetPosition() {
        return position;
    }

    public override void SetPosition(Vector3 value) {
        position = value;
    }

    /// <summary>
    /// Returns the live list that Update changes, holding at most 50 positions with the oldest
    /// first.
    /// </summary>
    public List<Vector3> GetPositionHistory() {
        return positionHistory;
    }

    /// <summary>
    /// True only for an Update in which either input differs from the previous Update's value.
    /// </summary>
    public bool HasInputChanged() {
        return hasInputChanged;
    }

    /// <summary>
    /// Also becomes true when speed changes, not only yaw.
    /// </summary>
    public bool HasTurned() {
        return hasTurned;
    }

    public bool IsWalking() {
        return isWalking;
    }

    public bool IsJumping() {
        return isJumping;
    }

    public bool IsGrounded() {
        return isGrounded;
    }

    public ColoredCube GetLeftArm() {
        return leftArm;
    }

    public Matrix GetLeftArmTransform() {
        return leftArmTransform;
    }

    public ColoredCube GetRightArm() {
        return rightArm;
    }

    public Matrix GetRightArmTransform() {
        return rightArmTransform;
    }

    public ColoredCube GetTorso() {
        return torso;
    }

    public Matrix GetTorsoTransform() {
        return torsoTransform;
    }

    public ColoredCube GetHead() {
        return head;
    }

    public Matrix GetHeadTransform() {
        return headTransform;
    }

    public ColoredCube GetLeftLeg() {
        return leftLeg;
    }

    public Matrix GetLeftLegTransform() {
        return leftLegTransform;
    }

    public ColoredCube GetRightLeg() {
        return rightLeg;
    }

    public Matrix GetRightLegTransform() {
        return rightLegTransform;
    }

    public override float GetSpeed() {
        return speed;
    }

    public override void SetSpeed(float value) {
        speed = value;
    }

    public override float GetYaw() {
        return yaw;
    }

    public override void SetYaw(float value) {
        yaw = value;
    }

    public override float GetPitch() {
        return pitch;
    }

    public override void SetPitch(float value) {
        pitch = value;
    }

    /// <summary>
    /// The view pitch, kept in the pitch field like GetPitch.
    /// </summary>
    public virtual float Distance() {
        return pitch;
    }
    
    public virtual int ForwardInput() {
        return forwardInput;
    }

    public virtual void ForwardInput(int value) {
        forwardInput = value;
    }

    public float GetWalkPhase() {
        return walkPhase;
    }

    public virtual int SidewaysInput() {
        return sidewaysInput;
    }

    public virtual void SidewaysInput(int value) {
        sidewaysInput = value;
    }

    public bool IsAscending() {
        return isAscending;
    }

    public bool IsJumpRequested() {
        return jumpRequested;
    }

    public void SetJumpRequested(bool value) {
        jumpRequested = value;
    }

    /// <summary>
    /// Rotates (0,0,-1) about Y by yaw. Yaw 0 gives (0,0,-1), and the result always has unit
    /// length.
    /// </summary>
    public virtual Vector3 Direction() {
        return Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(GetYaw()));
    }

    /// <summary>
    /// Direction crossed with up. For yaw 0 that is (0,0,-1) x (0,1,0) = (1,0,0), a unit vector
    /// perpendicular to Direction.
    /// </summary>
    public virtual Vector3 Sideways() {
        return Vector3.Cross(Direction(), Vector3.Up);
    }

    public Vector3 GetLookTarget() {
        return lookTarget;
    }

    public void SetLookTarget(Vector3 value) {
        lookTarget = value;
    }

    public AudioEmitter GetAudioEmitter() {
        return audioEmitter;
    }

    public override void Enter(WorldManager world) {
        // Always throws, so this entity is brought into a world through Spawn instead.
        throw new InvalidOperationException(StringDecoder.DecodeString(388777790));
    }

    /// <summary>
    /// Allocate memory and instantiate necessary objects
    /// </summary>
    /// <param name="world">The world this game object lives in</param>
    ///  <param name="position">The current position for this game object</param>
    public override void Spawn(WorldManager world, Vector3 position) {
        // Re-creating the list on each Spawn clears any earlier history. Capacity 60 leaves room
        // above the cap of 50 that Update enforces.
        positionHistory = new List<Vector3>(60);
        this.world = world;
        this.position = position;
        isGrounded = false;
        // Arms and torso use the cube's default colour. Head and legs share the skin colour set
        // below. Every limb matrix starts as the identity until the first Update.
        leftArm = new ColoredCube(0.25f, 0.25f, 0.6f);
        leftArmTransform = Matrix.Identity;
        rightArm = new ColoredCube(0.25f, 0.25f, 0.6f);
        rightArmTransform = Matrix.Identity;
        torso = new ColoredCube(0.5f, 0.25f, 0.7f);
        torsoTransform = Matrix.Identity;
        head = new ColoredCube(0.25f, 0.25f, 0.3f, new Color(229, 194, 152));
        headTransform = Matrix.Identity;
        leftLeg = new ColoredCube(0.15f, 0.15f, 0.5f, new Color(229, 194, 152));
        leftLegTransform = Matrix.Identity;
        rightLeg = new ColoredCube(0.15f, 0.15f, 0.5f, new Color(229, 194, 152));
        rightLegTransform = Matrix.Identity;
        legSwing = 0;
        // The listener is replaced at the end of each Update. This instance serves only footsteps
        // played before the first Update finishes.
        audioEmitter = new AudioEmitter();
        audioListener = new AudioListener();
    }

    public virtual void Jump() {
        // Only sets the flag. Update starts a jump from jumpRequested, not from isJumping.
        isJumping = true;
    }

    /// <summary>
    /// Update the size and position of the bounding box, and check for collisions.
    /// </summary>
    /// <param name="gameTime">The gameTime object necessary for managing all world updates.</param>
    /// <param name="listenerProvider">Provides the audio listener for 3D sounds</param>
    public override void Update(GameTime gameTime, IAudioListenerProvider listenerProvider) {
        // Removing before adding keeps the list at 50 entries or fewer, since Update is the only
        // place that adds to it.
        if (positionHistory.Count == 50) {
            positionHistory.RemoveAt(0);
        }
        positionHistory.Add(GetPosition());
        if (justLanded) {
            justLanded = false;
        }

        // isGrounded still holds the previous Update's result here, because it is reset further
        // down. Ascent therefore ends in the first Update after ground was found.
        if (isAscending) {
            isAscending = !isGrounded;
            if (!(velocity.Y < 0)) {
                ascendTicks += 1;
            }
        }

        // The request is used up on every Update, grounded or not, so a request made in the air is
        // dropped. At 60 frames per second the impulse is 10 x 1/60, about 0.167, added to Y
        // velocity, which then moves the position by that amount each Update.
        if (jumpRequested) {
            jumpRequested = false;
            if (isGrounded) {
                velocity.Y += 10f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                justLanded = true;
                isAscending = true;
                jumpStartTicks = ascendTicks;
            }
        }

        // These flags are recomputed from scratch below in every Update.
        isGrounded = false;
        hasInputChanged = false;
        hasTurned = false;
        isWalking = false;
        
        // A flat box 0.6 wide on X and Z, reaching from 0.15 below the position up to the position
        // itself.
        BoundingBox feet = new BoundingBox(
              new Vector3(GetPosition().X - 0.3f, GetPosition().Y - 0.15f, GetPosition().Z - 0.3f),
              new Vector3(GetPosition().X + 0.3f, GetPosition().Y + 0f,   GetPosition().Z + 0.3f)
             );

        // check for collisions, this uses aabb for collision
        for (int i = 0; i <= (int)Math.Abs(velocity.Y - 1f); i++)
        {
            // Each step checks one block layer, i below the position's layer, in five cells: the
            // centre and its four side neighbours. A cell counts only if its block is solid and
            // its bounds touch the feet box. The loop runs i from 0 to (int)|velocity.Y - 1|. Y
            // velocity 0 checks layers 0 and 1, -1.2 checks 0 to 2, and a rising 0.167 checks only
            // layer 0.
            bool bottomCollision = world.GetBlock((int)GetPosition().X, (int)GetPosition().Y - i, (int)GetPosition().Z).Solid && feet.Intersects(BlockBounds.GetBoundingBox((int)GetPosition().X, (int)GetPosition().Y - i, (int)GetPosition().Z));
            bool bottomBackCollision = world.GetBlock((int)GetPosition().X, (int)GetPosition().Y - i, (int)GetPosition().Z + 1).Solid && feet.Intersects(BlockBounds.GetBoundingBox((int)GetPosition().X, (int)GetPosition().Y - i, (int)GetPosition().Z + 1));
            bool bottomFrontCollision = world.GetBlock((int)GetPosition().X, (int)GetPosition().Y - i, (int)GetPosition().Z - 1).Solid && feet.Intersects(BlockBounds.GetBoundingBox((int)GetPosition().X, (int)GetPosition().Y - i, (int)GetPosition().Z - 1));
            bool bottomLeftCollision = world.GetBlock((int)GetPosition().X - 1, (int)GetPosition().Y - i, (int)GetPosition().Z).Solid && feet.Intersects(BlockBounds.GetBoundingBox((int)GetPosition().X - 1, (int)GetPosition().Y - i, (int)GetPosition().Z));
            bool bottomRightCollision = world.GetBlock((int)GetPosition().X + 1, (int)GetPosition().Y - i, (int)GetPosition().Z).Solid && feet.Intersects(BlockBounds.GetBoundingBox((int)GetPosition().X + 1, (int)GetPosition().Y - i, (int)GetPosition().Z));

            if (bottomCollision || bottomBackCollision || bottomFrontCollision || bottomLeftCollision || bottomRightCollision) {
                isGrounded = true;

                // Snaps Y to the hit layer's integer coordinate plus one, and the break keeps only
                // the first, highest hit. Example: Y 5.1 with a hit at i = 1 gives 5.
                SetPosition(new Vector3(
                                        GetPosition().X,
                                        (int)GetPosition().Y - i + 1,
                                        GetPosition().Z
                                    )
                                  );
                velocity.Y = 0;
                break;
            }
        }

        if (!isGrounded)
        {
            // Gravity adds -0.7 x dt per frame, about -0.0117 at 60 frames per second. It is not
            // scaled by dt again when added to the position, so fall speed depends on frame rate
            // twice.
            velocity.Y += -0.7f * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        // The forward and sideways inputs are passed on. When both are 0, no move is tried and the
        // result counts as not blocked.
        isBlocked = !TestMove(forwardInput, sidewaysInput, gameTime);
        // X and Z of velocity are zero here unless a subclass set them, so within this class only
        // Y changes in this step.
        SetPosition(GetPosition() + velocity);
        
        velocity.X = 0;
        velocity.Z = 0;

        // check for any change in values used for the walking animation
        if (lastYaw != GetYaw() || lastSpeed != GetSpeed()) {
            hasTurned = true;
        }

        if (lastForwardInput != forwardInput || lastSidewaysInput != sidewaysInput) {
            hasInputChanged = true;
        }

        // Saved after the comparisons, so the next Update compares against this frame.
        lastForwardInput = forwardInput;
        lastSidewaysInput = sidewaysInput;
        lastYaw = GetYaw();
        lastSpeed = GetSpeed();
        lastPitch = GetPitch();

        // set the leg angels
        float angle = (float)Math.Sin(legSwing) * 0.5f;
        float angle1 = (float)Math.Sin(legSwing - Math.PI) * 0.5f;

        // XNA multiplies row vectors from left to right. Each limb moves its pivot to the origin,
        // swings about X, turns by yaw, moves back and is then placed at the position plus a body
        // offset. The left arm pairs with the right leg on angle, and the right arm with the left
        // leg on angle1.
        leftArmTransform = Matrix.CreateTranslation(new Vector3(-0.175f, -0.3f, 0f)) * Matrix.CreateRotationX(angle) * Matrix.CreateRotationY(GetYaw()) * Matrix.CreateTranslation(new Vector3(0.175f, 0.3f, 0f)) * Matrix.CreateTranslation(position + new Vector3(-0.175f, 0.3f, 0f));
        rightArmTransform = Matrix.CreateTranslation(new Vector3(0.175f, -0.3f, 0f)) * Matrix.CreateRotationX(angle1) * Matrix.CreateRotationY(GetYaw()) * Matrix.CreateTranslation(new Vector3(-0.175f, 0.3f, 0f)) * Matrix.CreateTranslation(position + new Vector3(0.175f, 0.3f, 0f));

        // Torso and head only turn with yaw. They sit 0.8875 and 1.3875 above the position.
        torsoTransform = Matrix.CreateRotationY(GetYaw()) * Matrix.CreateTranslation(position + new Vector3(0, 0.887500048f, 0));
        headTransform = Matrix.CreateRotationY(GetYaw()) * Matrix.CreateTranslation(position + new Vector3(0f, 1.387500f, 0f));

        leftLegTransform = Matrix.CreateTranslation(new Vector3(-0.325f, -0.25f, 0f)) * Matrix.CreateRotationX(angle1) * Matrix.CreateRotationY(GetYaw()) * Matrix.CreateTranslation(new Vector3(0.325f, 0.25f, 0f)) * Matrix.CreateTranslation(position + new Vector3(-0.325f, 0.9225f, 0f));
        rightLegTransform = Matrix.CreateTranslation(new Vector3(0.325f, -0.25f, 0f)) * Matrix.CreateRotationX(angle) * Matrix.CreateRotationY(GetYaw()) * Matrix.CreateTranslation(new Vector3(-0.325f, 0.25f, 0f)) * Matrix.CreateTranslation(position + new Vector3(0.325f, 0.9225f, 0f));

        // Compares with the entry added at the start of this Update. Any change counts, whether
        // from gravity, the ground snap or the horizontal move, and it advances the swing.
        // Standing still resets it, so the limbs hang straight.
        if (GetPosition() != positionHistory[positionHistory.Count - 1]) {
            legSwing += 0.07f;
        } else {
            legSwing = 0f;
        }

        // TryMove runs before this point, so during a move it sees the value left by the previous
        // Update.
        if (!isGrounded) {
            isAirborne = true;
        } else {
            isAirborne = false;
        }

        // The emitter follows the body each frame. The listener fetched here is the one the next
        // Update's footsteps will use.
        audioEmitter.Position = GetPosition();
        audioEmitter.Forward = Direction();
        audioEmitter.Up = Vector3.Up;
        audioListener = listenerProvider.GetAudioListener();
    }

    ///  <summary>
    ///  Move in all directions based on the direction passed as parameters
    /// </summary>
    /// <param name="forward">Forward direction to move</param>
    /// <param name="sideways">Sideways direction to move</param>
    /// <param name="gameTime">gameTime object necessary for managing all world updates.</param>
    private bool TestMove(int forward, int sideways, GameTime gameTime) {
        // With no input this returns true without moving. Otherwise it passes on TryMove's result.
        if (forward != 0 || sideways != 0) {
            bool isCollided = !TryMove(forward, sideways, gameTime);

            if (!isCollided) {
                return true;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Attempts to move the object this method is called on in the direction it is faceing.
    /// </summary>
    /// <param name="forward">Forward direction to move</param>
    /// <param name="sideways">Sideways direction to move</param>
    /// <param name="gameTime">gameTime object necessary for managing all world updates.</param>
    private bool TryMove(int forward, int sideways, GameTime gameTime) {
        // Sideways input is weighted 0.8 before normalising. For yaw 0 with forward 1 and sideways
        // 1: (0,0,-1) + 0.8 x (1,0,0) = (0.8,0,-1), normalised to about (0.625,0,-0.781). Because
        // Direction and Sideways are perpendicular, the sum is zero only when both inputs are
        // zero, which TestMove rules out.
        Vector3 moveDirection = forward * Direction() + sideways * 0.8f * Sideways();

        moveDirection.Normalize();
        // Normalising means inputs larger than 1 change only the direction, not the speed. At 60
        // frames per second with moveSpeed 1 the step is 1.5/60 = 0.025 units.
        moveDirection *= 1.5f * (float)gameTime.ElapsedGameTime.TotalSeconds * moveSpeed;

        return TryMove(moveDirection, gameTime);
    }

    ///<summary>
    ///Attempts to move the object this method is called on in relation to the parameter direction
    ///</summary>
    ///<param name="direction">The direction to move</param>
    ///<param name="gameTime">The gameTime object necessary for managing all world updates.</param>
    private bool TryMove(Vector3 direction, GameTime gameTime) {
        Vector3 newPosition = position;
        
        // Each axis is tried and undone on its own, X first and then Z on top of the kept X. A
        // move blocked on one axis still slides along the other, and Y never changes here.
        newPosition.X += direction.X;

        if (!IsPositionFree(newPosition))
        {
            newPosition.X -= direction.X;
        }

        newPosition.Z += direction.Z;
        
        if (!IsPositionFree(newPosition))
        {
            newPosition.Z -= direction.Z;
        }

        // The block one unit below the new position decides whether a footstep can sound.
        Block ground = world.GetBlock(newPosition.X, newPosition.Y - 1, newPosition.Z);

        // All four conditions must hold: the object is a Player, the ground block is solid, the
        // ground scan of this Update found contact, and more than 1 unit has passed since the last
        // footstep.
        if (this is Player && ground.Solid && Vector3.Distance(newPosition, lastFootstepPosition) > 1f && isGrounded) {
            ContentLoader.SoundEffectLibrary.Play3DSound(StringDecoder.DecodeString(388777972), audioEmitter, audioListener);
            lastFootstepPosition = newPosition;
        }

        SetPosition(newPosition);

        if (!isAirborne)
        {
            isWalking = true;
            walkPhase += 0.2f;
            // bobOffset stays between -0.09 and 0. It reaches -0.09 when 0.5 x walkPhase is pi/2,
            // that is after about 16 moves of 0.2, and repeats every 2 pi of walkPhase.
            bobOffset = (float)Math.Abs(Math.Sin((0.5f * walkPhase))) * -0.09f;
        }
        else
        {
            // In the air the bob phase restarts, so walking resumes from an unbobbed height.
            walkPhase = 0;
            bobOffset = 0f;
        }

        return true;
    }

    // checks to see if the position that gets passed as a parameter colides with any blocks
    public bool IsPositionFree(Vector3 position) {
        // Define the area the Player would be in if they moved to this position
        BoundingBox bb = new BoundingBox(new Vector3(
                                                      position.X - 0.3f, position.Y + 0f, position.Z - 0.3f),
                                                      new Vector3(position.X + 0.3f, position.Y + 1.6f, position.Z + 0.3f)
                                                     );

        // The body box is 0.6 wide on X and Z and 1.6 tall from position.Y up. The checks below
        // test all 18 cells of the 3x3 columns at layers y and y+1, and return false at the first
        // solid block whose bounds touch the box. (int) truncates toward zero, so -0.5 maps to
        // cell 0.
        int x = (int)position.X;
        int y = (int)position.Y;
        int z = (int)position.Z;

        // The middle block
        Block block = world.GetBlock(x, y, z);
        if (block.Solid)
        {
            BoundingBox blockBounding = BlockBounds.GetBoundingBox(x,y,z);

            // A solid block only blocks the move when its bounds overlap the body box, so a
            // neighbouring cell is clear unless the box reaches into it.
            if (blockBounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block to left
        Block block1 = world.GetBlock(x - 1, y, z);
        if (block1.Solid) 
        {
            BoundingBox block1Bounding = BlockBounds.GetBoundingBox(x - 1, y, z);

            if (block1Bounding.Intersects(bb))
            {
                return false;
            }
        }

        //the block up and to the left
        Block block2 = world.GetBlock(x - 1, y + 1, z);
        if (block2.Solid)
        {
            BoundingBox block2Bounding = BlockBounds.GetBoundingBox(x - 1, y + 1, z);

            if (block2Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block to the right
        Block block3 = world.GetBlock(x + 1, y, z);
        if (block3.Solid)
        {
            BoundingBox block3Bounding = BlockBounds.GetBoundingBox(x + 1, y, z);

            if (block3Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block up and to the right
        Block block4 = world.GetBlock(x + 1, y + 1, z);
        if (block4.Solid)
        {
            BoundingBox block4Bounding = BlockBounds.GetBoundingBox(x + 1, y + 1, z);

            if (block4Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block in front
        Block block5 = world.GetBlock(x, y, z - 1);
        if (block5.Solid)
        {
            BoundingBox block5Bounding = BlockBounds.GetBoundingBox(x, y, z - 1);

            if (block5Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the blockup and in front  
        Block block6 = world.GetBlock(x, y + 1, z - 1);
        if (block6.Solid)
        {
            BoundingBox block6Bounding = BlockBounds.GetBoundingBox(x, y + 1, z - 1);

            if (block6Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block behind
        Block block7 = world.GetBlock(x, y, z + 1);
        if (block7.Solid)
        {
            BoundingBox block7Bounding = BlockBounds.GetBoundingBox(x , y, z + 1);

            if (block7Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block up and behind 
        Block block8 = world.GetBlock(x, y + 1, z + 1);
        if (block8.Solid)
        {
            BoundingBox block8Bounding = BlockBounds.GetBoundingBox(x , y + 1, z + 1);

            if (block8Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block behind and to the left
        Block block9 = world.GetBlock(x - 1, y, z + 1);
        if (block9.Solid)
        {
            BoundingBox block9Bounding = BlockBounds.GetBoundingBox(x - 1, y, z + 1);

            if (block9Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block in front & to the left
        Block block10 = world.GetBlock(x - 1, y, z - 1);
        if (block10.Solid)
        {
            BoundingBox block10Bounding = BlockBounds.GetBoundingBox(x - 1, y, z - 1);

            if (block10Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block behind and to the right
        Block block11 = world.GetBlock(x + 1, y, z + 1);
        if (block11.Solid)
        {
            BoundingBox block11Bounding = BlockBounds.GetBoundingBox(x + 1, y, z + 1);

            if (block11Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block in front & to the right
        Block block12 = world.GetBlock(x + 1, y, z - 1);
        if (block12.Solid)
        {
            BoundingBox block12Bounding = BlockBounds.GetBoundingBox(x + 1, y, z - 1);

            if (block12Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block up, behind and to the left
        Block block13 = world.GetBlock(x - 1, y + 1, z + 1);
        if (block13.Solid)
        {
            BoundingBox block13Bounding = BlockBounds.GetBoundingBox(x - 1, y + 1, z + 1);

            if (block13Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block up, in front and to the left
        Block block14 = world.GetBlock(x - 1, y + 1, z - 1);
        if (block14.Solid)
        {
            BoundingBox block14Bounding = BlockBounds.GetBoundingBox(x -1, y + 1, z - 1);

            if (block14Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block up, behind and to the right
        Block block15 = world.GetBlock(x + 1, y + 1, z + 1);
        if (block15.Solid)
        {
            BoundingBox block15Bounding = BlockBounds.GetBoundingBox(x + 1, y + 1, z + 1);

            if (block15Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block up, in front and to the right
        Block block16 = world.GetBlock(x + 1, y + 1, z - 1);
        if (block16.Solid)
        {
            BoundingBox block16Bounding = BlockBounds.GetBoundingBox(x + 1, y + 1, z - 1);

            if (block16Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // the block above
        Block block17 = world.GetBlock(x, y + 1, z);
        // This is the last cell tested. Reaching it means the other 17 cells are empty or do not
        // touch the box.
        if (block17.Solid)
        {
            BoundingBox block17Bounding = BlockBounds.GetBoundingBox(x , y + 1, z );

            if (block17Bounding.Intersects(bb))
            {
                return false;
            }
        }

        // if all tests pass
        return true;
    }

    /// <summary>
    /// Draws nothing. The limb cubes and their matrices are exposed through the getters above.
    /// </summary>
    public override void Draw(GraphicsDevice device) { }
}
