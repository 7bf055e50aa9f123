/*
 * xUnit makes a new ScriptTests for each test, so each starts from a freshly built scene with
 * standard output redirected into a buffer and Awake and Start already sent. Tests flip switches
 * through their named objects, advance time in 0.02 s frames with Run and check positions, speeds,
 * sounds and log lines against worked numbers. Parallel running is off because the scene, the
 * players list, Time and Console output are process-wide statics that every test replaces.
 */
using UnityEngine;

using ex2D;

using System;
using System.IO;

using Xunit;

using static Control.eType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests of the scripts, run in the example's scene and frame loop.
/// </summary>
public class ScriptTests
{
	/// <summary>
	/// Field initializers run before the constructor body, so the scene exists when the constructor
	/// sends Awake and Start.
	/// </summary>
	private Mech			m_mech		= Program.BuildScene();
	private StringWriter	m_said		= new StringWriter();		// What Debug.Log wrote.

	//---------------------------------------------------------------
	public ScriptTests()
	{
		Console.SetOut(m_said);
		Program.StartScene();
	}

	//---------------------------------------------------------------
	static void Run(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			Program.Frame();
		}
	}

	//---------------------------------------------------------------
	static Control Switch(Control.eType type)
	{
		return GameObject.Find(type.ToString()).GetComponent<Control>();
	}

	//---------------------------------------------------------------
	static void Toggle(Control.eType type)
	{
		Switch(type).ToggleSwitch();
	}

	//---------------------------------------------------------------
	static Transform Find(string name)
	{
		return GameObject.Find(name).transform;
	}

	//---------------------------------------------------------------
	static bool Playing(string cue)
	{
		// Source objects are named after their cues; true when any of them is playing.
		return Array.Exists(GameObject.FindObjectsOfType<AudioSource>(), source => source.gameObject.name == cue && source.isPlaying);
	}

	//---------------------------------------------------------------
	// The angle of the mech's velocity after the first step of thrust, in a new scene.
	static double FirstPush(float groundY, float thrusterAngle, float shapePower, out float speed)
	{
		// BuildScene empties the scene, so after FirstPush the calling test's m_mech no longer
		// belongs to it, and names found later refer to the last push's objects.
		Mech mech							= Program.BuildScene();
		Program.StartScene();
		Find("Ground").position				= new Vector3(0f, groundY, 0f);
		mech.m_thrusterObject.eulerAngles	= new Vector3(0f, 0f, thrusterAngle);
		mech.m_thrusterAngleShapePower		= shapePower;
		Toggle(ThrusterOn);
		Run(1);
		Vector3 velocity					= mech.GetComponent<Rigidbody>().velocity;
		speed								= velocity.magnitude;
		return Math.Atan2(velocity.y, velocity.x) * 180.0 / Math.PI;
	}

	//---------------------------------------------------------------
	[Fact]
	public void MovingPlatformGoesAlongXAndTurns()
	{
		Rigidbody platform	= GameObject.Find("Platform").rigidbody;
		// A y speed set from outside: the platform should drive only x, 2 after one frame and,
		// after 52 frames, 1.04 s and past the 1 s flip time, -2, with y kept.
		platform.velocity	= new Vector3(0f, 1f, 0f);

		Run(1);
		Assert.Equal(new Vector3(2f, 1f, 0f), platform.velocity);
		Run(51);
		Assert.Equal(new Vector3(-2f, 1f, 0f), platform.velocity);
	}

	//---------------------------------------------------------------
	[Fact]
	public void ParallaxFollowsCameraTravelAndKeepsOutsideMoves()
	{
		// With the multiplier at 0.5, the camera moving 4 takes the layer from 10 to 12, a move to
		// 13 from outside is kept, and the next camera move of 2 adds 1, giving 14.
		Transform layer = Find("Parallax");

		Run(2);
		Assert.Equal(10f, layer.position.x, 3);
		m_mech.transform.position = new Vector3(4f, 1.5f, 0f);
		Run(1);
		Assert.Equal(12f, layer.position.x, 3);
		layer.position = new Vector3(13f, 2f, 0f);
		Run(1);
		Assert.Equal(13f, layer.position.x, 3);
		m_mech.transform.position = new Vector3(6f, 1.5f, 0f);
		Run(1);
		Assert.Equal(14f, layer.position.x, 3);
	}

	//---------------------------------------------------------------
	[Fact]
	public void WheelsDriveFromTheTorqueCurveAndBrake()
	{
		WheelCollider wheel	= m_mech.m_wheels[1];
		// 60 / 60 * 2π * 0.5, about 3.14, where the curve gives about 68.6; reversing reads it at
		// -3.14, held at the first key's 100, so the torque is -100.
		float surfaceSpeed	= wheel.rpm / 60f * 2f * Mathf.PI * wheel.radius;

		Toggle(WheelsRight);
		Run(1);
		Assert.Equal(m_mech.m_wheelTorqueCurve.Evaluate(surfaceSpeed), wheel.motorTorque);

		Toggle(WheelsLeft);
		Run(1);
		Assert.Equal(0f, wheel.motorTorque);
		Assert.Equal(500f, wheel.brakeTorque);

		Toggle(WheelsRight);
		Run(1);
		Assert.Equal(-m_mech.m_wheelTorqueCurve.Evaluate(-surfaceSpeed), wheel.motorTorque);
		Assert.Equal(0f, wheel.brakeTorque);

		Toggle(WheelsLeft);
		Toggle(ThrusterOn);
		Run(25);
		Assert.Equal(0.3f, wheel.brakeTorque);
	}

	//---------------------------------------------------------------
	[Fact]
	public void BodyHeightMovesTheWheelsAndStopsAtTheLimits()
	{
		Transform wheels = Find("Wheels");

		Toggle(BodyUp);
		Run(10);
		// Wheels start at local y -0.6 and should be 0.1 lower after 10 frames, then stop at -1.5
		// with BodyUp turned off.
		Assert.Equal(-0.7f, wheels.localPosition.y, 3);
		Run(100);
		Assert.Equal(-1.5f, wheels.localPosition.y, 3);
		Assert.False(Switch(BodyUp).GetOn());

		Toggle(BodyDown);
		Run(110);
		Assert.Equal(-0.5f, wheels.localPosition.y, 3);
		Assert.False(Switch(BodyDown).GetOn());
	}

	//---------------------------------------------------------------
	[Fact]
	public void ThrusterPushesAlongTheShapedJetWithItsSounds()
	{
		Rigidbody body	= m_mech.GetComponent<Rigidbody>();
		Transform jet	= m_mech.m_thrusterObject;

		Toggle(ThrusterOn);
		Run(25);
		Assert.True(m_mech.m_jetEffects.activeSelf && Playing("JetStart") && Playing("JetLoop"));
		Assert.Equal(2, GameObject.FindObjectsOfType<AudioSource>().Length);
		Assert.True(body.velocity.y > 0f);

		Toggle(ThrusterOn);
		Run(1);
		Assert.True(Playing("JetEnd") && Playing("JetLoop"));
		Assert.False(m_mech.m_jetEffects.activeSelf);
		Run(10);
		Assert.False(Playing("JetLoop"));

		Toggle(ThrusterLeft);
		Run(10);
		float turnedLeft = jet.eulerAngles.z;
		Assert.True(turnedLeft > 90f);
		Toggle(ThrusterLeft);
		Toggle(ThrusterRight);
		Run(10);
		Assert.True(jet.eulerAngles.z < turnedLeft);

		FirstPush(0f, 90f, 2f, out float nearGround);
		FirstPush(-2000f, 90f, 2f, out float farFromGround);
		Assert.True(nearGround > farFromGround);
		// 45 and 135 degrees mirror about the vertical, so the pushes mirror too: 78.75 + 101.25 =
		// 180.
		Assert.Equal(78.75, FirstPush(0f, 45f, 3f, out _), 2);
		Assert.Equal(101.25, FirstPush(0f, 135f, 3f, out _), 2);
	}

	//---------------------------------------------------------------
	[Fact]
	public void MagnetPullsThrowsOnceAndTheArmTurns()
	{
		Rigidbody ball	= GameObject.Find("Ball").rigidbody;
		Transform arm	= m_mech.m_armObject;

		m_mech.OnBallGained();
		Toggle(WeaponOn);
		Run(1);
		// The ball starts at x 4 and the mech at 0, so a negative x speed is a pull towards the
		// mech.
		Assert.True(ball.velocity.x < 0f && m_mech.GetMagnetOn());
		Run(55);
		float pulled = ball.velocity.x;
		Toggle(WeaponOn);
		Run(2);
		float thrown = ball.velocity.x;
		Run(1);
		Assert.True(thrown > pulled);
		// Unchanged a frame later, so the throw impulse comes once, and exactly one commentator
		// line is written for it.
		Assert.Equal(thrown, ball.velocity.x);
		Assert.Equal("Commentator: CTShooting (CTFBoth)" + Environment.NewLine, m_said.ToString());

		m_mech.OnBallLost();
		m_mech.OnBallGained();
		Toggle(WeaponOn);
		Run(10);
		Toggle(WeaponOn);
		Run(2);
		Assert.Equal("Commentator: CTShooting (CTFBoth)" + Environment.NewLine, m_said.ToString());

		Toggle(WeaponLeft);
		Run(10);
		float turnedLeft = arm.eulerAngles.z;
		Assert.True(turnedLeft > 0f && turnedLeft < 90f && arm.localPosition.y > 0f);
		Toggle(WeaponLeft);
		Toggle(WeaponRight);
		Run(20);
		Assert.True(arm.eulerAngles.z < turnedLeft);
	}

	//---------------------------------------------------------------
	[Fact]
	public void HibernationSwitchesOffAndLowersTheBody()
	{
		Toggle(WheelsLeft);
		// With Dave aboard the switch stays on through 2.4 s; after he leaves, 120 frames, past
		// the 2 s shutdown time, should turn every switch off and lower the wheels to -0.5.
		Run(120);
		Assert.True(Switch(WheelsLeft).GetOn());
		Assert.Equal(-0.6f, Find("Wheels").localPosition.y, 3);

		Find("Dave").GetComponent<PlayerDave>().SetInMech(null);
		Run(120);
		Assert.DoesNotContain(m_mech.gameObject.GetComponentsInChildren<Control>(), cont => cont.GetOn());
		Assert.Equal(-0.5f, Find("Wheels").localPosition.y, 3);

		// A rebuilt mech tipped to 280 degrees, with its new player aboard, should also settle at
		// -0.5 within 2.4 s.
		Program.BuildScene().transform.eulerAngles = new Vector3(0f, 0f, 280f);
		Program.StartScene();
		Run(120);
		Assert.Equal(-0.5f, Find("Wheels").localPosition.y, 3);

		// The arc runs from 75 counter-clockwise to -75, which is 285, both ends included; 435 is
		// 75 again and -80 is 280, so both lie on it.
		Assert.True(Utils.IsWithinAngle(75f, 75f, -75f) && Utils.IsWithinAngle(285f, 75f, -75f));
		Assert.False(Utils.IsWithinAngle(74f, 75f, -75f) || Utils.IsWithinAngle(286f, 75f, -75f));
		Assert.True(Utils.IsWithinAngle(435f, 75f, -75f) && Utils.IsWithinAngle(-80f, 75f, -75f));
	}

	//---------------------------------------------------------------
	[Fact]
	public void VisualsFollowTheGroundTheWheelsArmAndThruster()
	{
		Transform visual = m_mech.m_wheelVisuals[0];

		Run(1);
		Assert.Equal(0.5f, visual.position.y, 3);
		// 60 rpm is 360 degrees a second, so one 0.02 s frame turns the wheel 7.2 degrees
		// clockwise, read back as 352.8.
		Assert.Equal(360f - 60f * 6f * 0.02f, visual.eulerAngles.z, 2);
		Assert.Equal((Vector2)visual.position, (Vector2)Find("FootLeft").position);
		Assert.Equal((Vector2)m_mech.m_wheelVisuals[1].position, (Vector2)Find("FootRight").position);
		Assert.Equal(visual.eulerAngles.z, Find("FootLeft").eulerAngles.z, 2);

		Toggle(WeaponLeft);
		m_mech.transform.position = new Vector3(3f, 1.5f, 0f);
		Run(10);
		Assert.Equal(m_mech.m_armObject.position, Find("MagnetHangingArm").position);
		Assert.Equal(m_mech.m_armObject.eulerAngles.z, Find("MagnetHangingArm").eulerAngles.z, 3);
		Assert.Equal(m_mech.m_thrusterObject.position, Find("ThrusterHangingArm").position);
		Assert.Equal(90f, Find("ThrusterHangingArm").eulerAngles.z, 3);

		Find("Ground").position = new Vector3(0f, -100f, 0f);
		Run(1);
		Assert.Equal(0.4f, visual.position.y, 3);
	}

	//---------------------------------------------------------------
	[Fact]
	public void BallTimersTeleportAndGameComplete()
	{
		m_mech.OnBallGained();
		Run(25);
		// 25 frames of 0.02 s make 0.5 s; losing the ball resets the gained timer to 0, and 10
		// frames then give 0.2.
		Assert.Equal(0.5f, m_mech.GetTimeSinceBallGained(), 3);
		Assert.Equal(0f, m_mech.GetTimeSinceBallLost());
		m_mech.OnBallLost();
		Run(10);
		Assert.Equal(0f, m_mech.GetTimeSinceBallGained());
		Assert.Equal(0.2f, m_mech.GetTimeSinceBallLost(), 3);

		Assert.Equal((Vector2)Find("Teleporter").position, m_mech.GetTeleportPos());

		Toggle(ThrusterOn);
		Run(1);
		m_mech.OnGameComplete();
		Run(11);
		// Game completion should silence the jet loop within 11 frames, though ThrusterOn is still
		// on.
		Assert.False(Playing("JetLoop"));
	}
}
