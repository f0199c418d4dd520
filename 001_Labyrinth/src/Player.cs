using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public sealed class Player : PlayerCharacter, IAudioListenerProvider
{
    /// <summary>
    /// killTimer backs GetJumpCount and SetJumpCount; killTimerDuration backs GetHealth and
    /// SetHealth.
    /// </summary>
    private int killTimer;
    private int killTimerDuration;

    /// <summary>
    /// The eye height above the body; it drops by 0.1 per update after death, bottoming out at
    /// about 0.1.
    /// </summary>
    private float buffer = 1.6f;

    public override int GetHealth()
    {
        return killTimerDuration;
    }

    private AudioListener audioListener;

    public bool hasMoved;

    public Player()
    {
        walkPhase = 0.0f;
        isEnabled = false;
        fallSpeed = 0.03f;

        killTimer = 0;
        killTimerDuration = 100;

        this.audioListener = new AudioListener();
    }

    public override Vector3 MoveY()
    {
        return SharedHandles.primaryHandle.GetRight();
    }

    public int GetJumpCount()
    {
        return killTimer;
    }

    public override Vector3 Direction()
    {
        return SharedHandles.primaryHandle.GetFlatForward();
    }

    public override float Distance()
    {
        return SharedHandles.primaryHandle.GetPitch();
    }

    public override void SetSpeed(float x)
    {
        Console.WriteLine(StringDecoder.DecodeString(388777953));
        SharedHandles.primaryHandle.SetPitch(x);
    }

    public override float GetYaw()
    {
        return SharedHandles.primaryHandle.GetYaw();
    }

    public override void SetYaw(float x)
    {
        Console.WriteLine(StringDecoder.DecodeString(388777907));
        SharedHandles.primaryHandle.SetYaw(x);
    }

    public override float GetPitch()
    {
        return 0f;
    }

    public override int GridX()
    {
        return gridX;
    }

    public override int GridZ()
    {
        return gridZ;
    }

    public override void GridX( int x )
    {
        this.gridX = x;
    }

    public override void GridZ( int z )
    {
        this.gridZ = z;
    }

    public void SetJumpCount(int x)
    {
        killTimer = x;
    }

    public void SetHealth(int x)
    {
        // Once health has gone negative it is frozen, so a dead player cannot be revived this way.
        if (killTimerDuration < 0)
            return;

        killTimerDuration = x;

        // A negative health sets isJumping, and Update uses that flag to lower the camera.
        if (x < 0)
            isJumping = true;
    }

    public AudioListener GetAudioListener()
    {
        return audioListener;
    }

    public override void Update(GameTime gt, IAudioListenerProvider listener)
    {
        // Holding left shift doubles the movement speed.
        if (InputState.GetInstance().IsKeyPressed(Keys.LeftShift, false))
        {
            moveSpeed = 2.0f;
        }
        else
        {
            moveSpeed = 1.0f;
        }

        hasMoved = false;

        base.Update(gt, listener);

        audioListener.Position = GetPosition();
        audioListener.Up = Vector3.Up;
        audioListener.Forward = SharedHandles.primaryHandle.GetForward();

        // Grid coordinates are cleared after base.Update, so GetGridX and GetGridZ report 0
        // between updates.
        gridX = gridZ = 0;

        if (isJumping && buffer > 0.1f)
            buffer -= 0.1f;

        // The camera follows the body, lifted by buffer, and the walking bob is added after that.
        SharedHandles.primaryHandle.SetPosition(new Vector3(GetPosition().X, GetPosition().Y + buffer, GetPosition().Z));

        if (isWalking)
        {
            SharedHandles.primaryHandle.SetPosition(SharedHandles.primaryHandle.GetPosition() + new Vector3(0, bobOffset, 0));
        }
    }
}
