/*
 * A first-person player tied to the primary camera. Its facing, sideways and yaw values are read
 * from and written to that camera. Each Update runs the base class update and then places the
 * camera and the audio listener from the resulting position. Health starts at 100, and a negative
 * health sets isJumping, which makes Update lower the eye height step by step.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

public sealed class Player : PlayerCharacter, IAudioListenerProvider
{
    /// <summary>
    /// jumpCount backs GetJumpCount and SetJumpCount; health backs GetHealth and
    /// SetHealth.
    /// </summary>
    private int jumpCount;
    private int health;

    /// <summary>
    /// Camera height above the body position. Update lowers it by 0.1 per call while isJumping is
    /// set and it is still above 0.1.
    /// </summary>
    private float eyeHeight = 1.6f;

    public override int GetHealth()
    {
        return health;
    }

    private AudioListener audioListener;

    public bool hasMoved;

    public Player()
    {
        walkPhase = 0.0f;
        isEnabled = false;
        fallSpeed = 0.03f;

        jumpCount = 0;
        health = 100;

        this.audioListener = new AudioListener();
    }

    public override Vector3 Sideways()
    {
        return SharedHandles.primaryHandle.GetRight();
    }

    public int GetJumpCount()
    {
        return jumpCount;
    }

    public override Vector3 Direction()
    {
        return SharedHandles.primaryHandle.GetFlatForward();
    }

    public override float Distance()
    {
        return SharedHandles.primaryHandle.GetPitch();
    }

    public override void SetSpeed(float value)
    {
        // Logs a message, then passes the value to the camera's SetPitch.
        Console.WriteLine(StringDecoder.DecodeString(388777953));
        SharedHandles.primaryHandle.SetPitch(value);
    }

    public override float GetYaw()
    {
        return SharedHandles.primaryHandle.GetYaw();
    }

    public override void SetYaw(float value)
    {
        Console.WriteLine(StringDecoder.DecodeString(388777907));
        SharedHandles.primaryHandle.SetYaw(value);
    }

    public override float GetPitch()
    {
        return 0f;
    }

    public override int ForwardInput()
    {
        return forwardInput;
    }

    public override int SidewaysInput()
    {
        return sidewaysInput;
    }

    public override void ForwardInput( int value )
    {
        this.forwardInput = value;
    }

    public override void SidewaysInput( int value )
    {
        this.sidewaysInput = value;
    }

    public void SetJumpCount(int value)
    {
        jumpCount = value;
    }

    public void SetHealth(int value)
    {
        // Once the stored health is below zero, further changes are ignored; the check reads the
        // stored health, not the new value.
        if (health < 0)
            return;

        health = value;

        if (value < 0)
            isJumping = true;
    }

    public AudioListener GetAudioListener()
    {
        return audioListener;
    }

    public override void Update(GameTime gt, IAudioListenerProvider listener)
    {
        // Holding left shift raises moveSpeed from 1.0 to 2.0; the speed is set before base.Update
        // runs.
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

        // The listener is placed after base.Update, so it follows the position this update
        // produced and faces where the camera faces.
        audioListener.Position = GetPosition();
        audioListener.Up = Vector3.Up;
        audioListener.Forward = SharedHandles.primaryHandle.GetForward();

        // The inputs are cleared after base.Update, so ForwardInput and SidewaysInput report 0
        // between updates.
        forwardInput = sidewaysInput = 0;

        if (isJumping && eyeHeight > 0.1f)
            eyeHeight -= 0.1f;

        // The camera follows the body, lifted by eyeHeight, and the walking bob is added after that.
        SharedHandles.primaryHandle.SetPosition(new Vector3(GetPosition().X, GetPosition().Y + eyeHeight, GetPosition().Z));

        if (isWalking)
        {
            SharedHandles.primaryHandle.SetPosition(SharedHandles.primaryHandle.GetPosition() + new Vector3(0, bobOffset, 0));
        }
    }
}
