/*
 * Drives a player-operated mech on each physics step from the states of its child Control
 * switches. Wheel switches set a signed drive direction, body switches raise or lower the wheels,
 * thruster switches tilt and fire a jet, and weapon switches swing an arm whose magnet pulls the
 * ball and throws it on release. FixedUpdate first gathers the switch states into local speeds and
 * persistent rotation and power fields, then applies torque, brakes, forces and transforms in a
 * fixed order. Idle and tipped-over timers toggle switches back towards a lowered, powered-down
 * state, and OnBallGained and OnBallLost feed the ball timers read by the getters.
 */
using UnityEngine;

using ex2D;

using System;


using System.Collections.Generic;





public class Mech : MonoBehaviour

{

	public float				m_moveAmount;		// Percentage of top speed.

	public float				m_moveTime;			// The time in seconds it should take to reach top speed.



	private Rigidbody			m_body			= null;

	private float 				m_time			= 0f;

	private float 				m_wheelSpeedDampening;



	// Global Settings

	public Vector3				m_centerOfMass;

	public float				m_wheelBrakeTorque			= 500.0f;



	// Wheels

	public AnimationCurve 		m_wheelTorqueCurve;



	// Body Height

	public float				m_bodyHeightSpeed			= 0.2f;

	public AnimationCurve 		m_bodyHeightCurve;

	public float				m_bodyHeightRatioStart		= 0.1f;

	/// <summary>
	/// Body height as a 0..1 ratio, kept clamped by FixedUpdate and mapped through
	/// m_bodyHeightCurve to the wheels' local offset.
	/// </summary>
	private float				m_bodyHeightRatio			= 0f;



	// Thrust

	public AnimationCurve		m_thrustPowerCurve;
	public AnimationCurve		m_thrustHeightCurve;
	public AnimationCurve		m_thrustSpeedCurve;
	public AnimationCurve		m_thrustSpeedVertCurve;



	public float				m_thrusterTopSpeed			= 0.5f;

	public float				m_thrusterAcceleration		= 0.03f;

	public float				m_thrusterDeceleration		= 0.03f;

	public float				m_thrusterAngleShapePower	= 2.0f;

	public float				m_thrusterForceMultiplier	= 50.0f;

	public float				m_thrusterForceCurveSpeed	= 0.001f;

	
	// Magnet

	public float				m_magnetForce;
	public float 				m_magnetThrowImpulse;

	public AnimationCurve		m_magnetAngleMult;
	public AnimationCurve		m_magnetDistanceMult;


	// Arm
	public float				m_armTopSpeed			= 0.5f;

	public float				m_armAcceleration		= 0.03f;

	public float				m_armDeceleration		= 0.03f;



	// Wheels
	public List<WheelCollider> 	m_wheels;
	public List<Transform>		m_wheelVisuals;


	// Objects and Visuals
	public Transform			m_thrusterObject;
	public Transform			m_armObject;
	public Transform			m_handObject;

	public GameObject			m_jetEffects;

	public Rigidbody			m_legFootRight;
	public Rigidbody			m_legFootLeft;


	// Hanging Arm Object

	public Rigidbody			m_magnetHangingArmObject;
	public Rigidbody			m_thrusterHangingArmObject;



	private List<Control>		m_controls;
	private Transform			m_wheelsObject;
	/// <summary>
	/// Degrees added to the thruster's z rotation on every physics step; it is not scaled by time
	/// when applied.
	/// </summary>
	private float				m_thrusterRotationAmmount;
	private bool				m_thrusterIsOn;
	/// <summary>
	/// Grows by m_thrusterForceCurveSpeed per physics step while firing and resets to zero when
	/// off, so with 0.001 it takes 1000 steps to reach 1 on m_thrustPowerCurve.
	/// </summary>
	private float				m_thrusterPowerStage;
	private float 				m_thrusterPower;
	/// <summary>
	/// Arm spin in degrees per second; unlike the thruster value it is multiplied by the step time
	/// when applied.
	/// </summary>
	private float				m_armRotationAmmount;


	// Magnet Gizmo

	public Transform			m_teleporter;
	public AnimationCurve		m_magnetAngleOffsetY;

	private bool				m_wasMagnetOn;
	/// <summary>
	/// Stays null if no object named "Ball" exists at Start.
	/// </summary>
	private Rigidbody			m_ball;


	// Hibernation

	public float				m_noPlayersShutdownTime		= 10.0f;
	public float				m_onSideLowerLegsTime		= 10.0f;

	private float				m_noPlayersInsideTimer;
	private float				m_mechOnSideTimer;

	[SerializeField] private AudioCue	m_soundJetStart;
	[SerializeField] private AudioCue	m_soundJetLoop;
	[SerializeField] private AudioCue	m_soundJetEnd;

	private Quaternion 			m_wheelRotSlowLeft 	= Quaternion.identity;
	private Quaternion			m_wheelRotSlowRight = Quaternion.identity;
	private bool				m_hasBall;
	/// <summary>
	/// Grows only while m_hasBall is true and is reset by OnBallLost, so it measures how long the
	/// current hold has lasted.
	/// </summary>
	private float				m_timeSinceBallGained;
	private float				m_timeSinceBallLost;
	private AudioSource			m_soundSourceJetLoop;

	//---------------------------------------------------------------
	public Vector2	GetTeleportPos()
	{
		return m_teleporter.position;
	}

	//---------------------------------------------------------------
	public bool		GetMagnetOn()
	{
		return m_wasMagnetOn;
	}

	//---------------------------------------------------------------
	public float	GetTimeSinceBallGained()
	{
		return m_timeSinceBallGained;
	}

	//---------------------------------------------------------------
	public float 	GetTimeSinceBallLost()
	{
		return m_timeSinceBallLost;
	}

	//---------------------------------------------------------------
	void Start()
	{
		m_body 					= GetComponent<Rigidbody>();
		m_wheelsObject			= transform.FindChild ("Wheels");
		m_bodyHeightRatio		= m_bodyHeightRatioStart;

		m_body.centerOfMass		= m_centerOfMass;

		GameObject ballObject	= GameObject.Find ("Ball");

		if (ballObject)
		{
			// Only the name lookup links the mech to the ball; the magnet code later uses m_ball
			// without a null check.
			m_ball	= ballObject.rigidbody;
		}

		if(m_magnetHangingArmObject != null)
		{
			// Unparented so the hanging arms move as independent rigidbodies; the end of
			// FixedUpdate drives them with MovePosition and MoveRotation to follow the arm and
			// thruster.
			m_magnetHangingArmObject.transform.parent = null;
		}

		if(m_thrusterHangingArmObject != null)
		{
			m_thrusterHangingArmObject.transform.parent = null;
		}
	}

	//---------------------------------------------------------------
	int GetNumPlayersInMech()
	{
		// Counts active players whose spawned object has a PlayerDave reporting this mech;
		// inactive players and players with no object are skipped.
		int numPlayers = 0;

		for (int playerIndex = 0; playerIndex < SystemPlayers.GetPlayers().Count; playerIndex++)
		{
			PlayerData playerData = SystemPlayers.GetPlayers()[playerIndex];

			if (playerData.GetActive() && playerData.GetGameObject() != null)
			{
				PlayerDave playerDave = playerData.GetGameObject().GetComponent<PlayerDave>();

				if (playerDave.GetInMech() == this)
				{
					++numPlayers;
				}
			}
		}

		return numPlayers;
	}

	//---------------------------------------------------------------
	public void OnGameComplete()
	{
		if(m_soundJetLoop != null && m_soundSourceJetLoop != null)
		{
			SystemAudio.StopFade(m_soundSourceJetLoop, 0.2f);
			// Cleared so the ThrusterOn off-branch will not fade the same source again.
			m_soundSourceJetLoop = null;
		}
	}

	//---------------------------------------------------------------
	void FixedUpdate()
	{
		m_time					+= Time.fixedDeltaTime;

		if(m_hasBall)
		{
			m_timeSinceBallGained	+= Time.fixedDeltaTime;
		}
		else
		{
			m_timeSinceBallLost	+= Time.fixedDeltaTime;
		}

		float moveSpeed     	= 0f;
		float thrusterHSpeed	= 0f;
		float magnetHSpeed		= 0f;

		// The previous step's state lets the ThrusterOn cases detect the on and off edges that
		// start and end the jet sounds.
		bool    thrusterWasOn	= m_thrusterIsOn;

		// Cleared each step and set again only if some ThrusterOn switch is still on.
		m_thrusterIsOn      	= false;

		if(GetNumPlayersInMech() > 0)
		{
			m_noPlayersInsideTimer = 0.0f;
		}
		else
		{
			m_noPlayersInsideTimer += Time.fixedDeltaTime;
		}

		// Get the angle to determine if the mech is tipped over or not.

		float angle = transform.eulerAngles.z;

		if (Utils.IsWithinAngle( angle, 75, -75))
		{
			m_mechOnSideTimer += Time.fixedDeltaTime;
		}
		else
		{
			m_mechOnSideTimer = 0.0f;
		}

		// Other Objects
		foreach (Control cont in gameObject.GetComponentsInChildren<Control>())
		{
			// Force shutdown?
			if(m_noPlayersInsideTimer >= m_noPlayersShutdownTime)
			{
				// Once the idle timer expires, every switched-on control except BodyDown is turned
				// off and BodyDown is turned on while the body is raised. Because this runs before
				// the state switch below, the new state takes effect in this same step.
				if(cont.GetOn() && cont.m_type != Control.eType.BodyDown)
				{
					cont.ToggleSwitch();
				}
				else if(!cont.GetOn() && cont.m_type == Control.eType.BodyDown && m_bodyHeightRatio > 0.0f)
				{
					cont.ToggleSwitch();
				}
			}

			// If the mech is turned over for a certain amount of time and the body is up, turn it off.

			if (!cont.GetOn() && cont.m_type == Control.eType.BodyDown && m_mechOnSideTimer > m_onSideLowerLegsTime && m_bodyHeightRatio > 0.0f)
			{
				cont.ToggleSwitch();
				m_mechOnSideTimer = 0.0f;
			}

			// States

			if (cont.GetOn())
			{
				// On

				switch (cont.m_type)
				{
					case Control.eType.WheelsLeft:
						moveSpeed--;
						break;

					case Control.eType.WheelsRight:
						moveSpeed++;
						break;

					case Control.eType.BodyUp:
						if (m_bodyHeightRatio >= 1.0f)
						{
							// The switch turns itself off at the top, but this step still adds and
							// clamps; at 0.2 per second a full rise from 0 takes 5 seconds.
							cont.ToggleSwitch();
						}

						m_bodyHeightRatio += m_bodyHeightSpeed * Time.fixedDeltaTime;
						m_bodyHeightRatio = Mathf.Clamp01(m_bodyHeightRatio);
						break;

					case Control.eType.BodyDown:
						if (m_bodyHeightRatio <= 0.0f)
						{
							cont.ToggleSwitch();
						}

						m_bodyHeightRatio -= m_bodyHeightSpeed * Time.fixedDeltaTime;
						m_bodyHeightRatio = Mathf.Clamp01(m_bodyHeightRatio);
						break;

					case Control.eType.ThrusterLeft:
						thrusterHSpeed--;
						break;

					case Control.eType.ThrusterRight:
						thrusterHSpeed++;
						break;

					case Control.eType.ThrusterOn:

						m_thrusterIsOn = true;

						// Sounds start only on the step the thruster goes from off to on, so the
						// loop is not restarted every step.
						if (!thrusterWasOn)
						{
							if (m_soundJetStart != null)
							{
								SystemAudio.Play(m_soundJetStart);
							}

							if (m_soundJetLoop != null)
							{
								m_soundSourceJetLoop = SystemAudio.Play(m_soundJetLoop);
							}
						}

						break;

					case Control.eType.WeaponLeft:
						magnetHSpeed--;
						break;

					case Control.eType.WeaponRight:
						magnetHSpeed++;
						break;

					case Control.eType.WeaponOn:
					{
						m_wasMagnetOn = true;

						float force = m_magnetForce;
						// The pull is scaled by two curves: the angle between the hand-to-ball
						// direction and the arm's right axis, and the 2D hand-to-ball distance.
						// The force is negated so the ball is drawn towards the hand.
						float angToBall = Vector2.Angle(m_ball.position - m_handObject.position, m_armObject.rotation * Vector3.right);
						force *= m_magnetAngleMult.Evaluate(angToBall);
						force *= m_magnetDistanceMult.Evaluate(((Vector2)(m_ball.position - m_handObject.position)).magnitude);
						Vector3 impulse = (m_ball.position - m_handObject.position).normalized * force;
						m_ball.AddForce(-impulse);
					}
						break;

					case Control.eType.ShieldLeft:
					case Control.eType.ShieldRight:
						break;

					case Control.eType.ShieldOn:
						break;
				}
			}
			else
			{
				// Off

				switch (cont.m_type)
				{
					case Control.eType.WeaponOn:
					{
						// A release throws the ball away from the hand as an impulse scaled by the
						// same angle and distance curves, and queues a shooting comment if the
						// ball was held for more than a second.
						if(m_wasMagnetOn)
						{
							m_wasMagnetOn = true;

							float force = m_magnetThrowImpulse;
							float angToBall = Vector2.Angle(m_ball.position - m_handObject.position, m_armObject.rotation * Vector3.right);
							force *= m_magnetAngleMult.Evaluate(angToBall);
							force *= m_magnetDistanceMult.Evaluate(((Vector2)(m_ball.position - m_handObject.position)).magnitude);
							Vector3 impulse = (m_ball.position - m_handObject.position).normalized * force;
							m_ball.AddForce(impulse, ForceMode.Impulse);

							if(m_timeSinceBallGained > 1.0f)
							{
								SystemCommentator.Get.AddCommentToQueue(Comment.eCommentType.CTShooting, Comment.eCommentTeamFocus.CTFBoth);
							}
						}

						m_wasMagnetOn = false;
					}
						break;

					case Control.eType.ThrusterOn:

						if(thrusterWasOn)
						{
							if(m_soundJetEnd != null)
							{
								SystemAudio.Play(m_soundJetEnd);
							}

							if(m_soundSourceJetLoop != null)
							{
								SystemAudio.StopFade(m_soundSourceJetLoop, 0.2f);
								m_soundSourceJetLoop = null;
							}
						}

						break;
				}
			}
		}

		// Thruster Direction

		float thrusterAngle		= m_thrusterObject.rotation.eulerAngles.z;

		// Angles strictly between 0 and 180 are bent towards straight up. With shape power 2, 135
		// becomes (45/90)=0.5, squared to 0.25, then 0.25*90+90 = 112.5.
		if (thrusterAngle > 0 && thrusterAngle < 180)
		{
			thrusterAngle 		= (thrusterAngle - 90f) / 90f;
			thrusterAngle 		= Mathf.Sign(thrusterAngle) * Mathf.Pow(Mathf.Abs(thrusterAngle), m_thrusterAngleShapePower);
			thrusterAngle 		= thrusterAngle * 90f + 90f;
		}

		Vector3 dir = Quaternion.Euler(0, 0, thrusterAngle) * Vector3.right;

		// MOVE THRUSTER POWER UP OR SHUT DOWN
		if(m_thrusterIsOn)
		{
			RaycastHit h;

			// The ray starts 9 units above the mech at z 0 and runs against the thrust direction
			// to the Ground layer; a miss leaves 10000, which feeds the height curve as very high.
			Vector3 startPos	= transform.position + Vector3.up * 9f;

			startPos.z			= 0;

			float dist = 10000;

			int layerMask = 1 << LayerMask.NameToLayer("Ground");

			if (Physics.Raycast (startPos, -dir, out h, 1000, layerMask))
			{
				dist 			= h.distance;
			}

			m_thrusterPowerStage	+= m_thrusterForceCurveSpeed;
			m_thrusterPower			= m_thrustPowerCurve.Evaluate(m_thrusterPowerStage) * m_thrustHeightCurve.Evaluate(dist);
			m_jetEffects.SetActive(true);
		}
		else
		{
			m_thrusterPowerStage	= 0.0f;
			// Power decays by 10% per step, so from 1.0 it drops below the 0.5 brake threshold
			// after 7 steps (0.9^7 ≈ 0.478).
			m_thrusterPower 		*= 0.9f;
			m_jetEffects.SetActive(false);
		}

		// Move Thruster Rotation

		if (thrusterHSpeed < 0)
		{
			// The top speed is checked before adding, so the value can overshoot the limit by one
			// step's acceleration.
			if (m_thrusterRotationAmmount < m_thrusterTopSpeed)
			{
				m_thrusterRotationAmmount += m_thrusterAcceleration * Time.fixedDeltaTime;
			}
		}
		else if (thrusterHSpeed > 0)
		{
			if (m_thrusterRotationAmmount > -m_thrusterTopSpeed)
			{
				m_thrusterRotationAmmount -= m_thrusterAcceleration * Time.fixedDeltaTime;
			}
		}
		else
		{
			// With no input the rotation decays towards zero by a fraction decel*dt per step, for
			// example 0.03*0.02 = 0.06% at a 50 Hz step.
			m_thrusterRotationAmmount -=  m_thrusterRotationAmmount * m_thrusterDeceleration * Time.fixedDeltaTime;
		}

		// Move Arm Rotation

		if (magnetHSpeed < 0)
		{
			if (m_armRotationAmmount < m_armTopSpeed)
			{
				m_armRotationAmmount += m_armAcceleration * Time.fixedDeltaTime;
			}
		}
		else if (magnetHSpeed > 0)
		{
			if (m_armRotationAmmount > -m_armTopSpeed)
			{
				m_armRotationAmmount -= m_armAcceleration * Time.fixedDeltaTime;
			}
		}
		else
		{
			m_armRotationAmmount -=  m_armRotationAmmount * m_armDeceleration * Time.fixedDeltaTime;
		}

		// Apply force

		if (moveSpeed != 0f)
		{
			foreach (WheelCollider wheel in m_wheels)
			{
				// rpm/60*2π*radius is the wheel's surface speed; multiplying by moveSpeed makes it
				// positive when rolling in the driven direction. For example, 60 rpm with radius
				// 0.5 gives about 3.14, which is looked up on the torque curve.
				wheel.motorTorque = moveSpeed * m_wheelTorqueCurve.Evaluate(moveSpeed * (wheel.rpm / 60.0f * 2.0f * Mathf.PI * wheel.radius));
				wheel.brakeTorque = 0f;
			}
		}
		else
		{
			foreach (WheelCollider wheel in m_wheels)
			{
				wheel.motorTorque = 0f;

				// Full brakes apply only while thruster power is at most 0.5, so the mech can
				// slide while the jet is pushing.
				if (m_thrusterPower <= 0.5f)
				{
					wheel.brakeTorque = m_wheelBrakeTorque;
				}
				else
				{
					wheel.brakeTorque = 0.3f;
				}
			}
		}

		// Move Wheel Visuals

		for (int i = 0; i < m_wheels.Count && i < m_wheelVisuals.Count; i++)
		{
			WheelCollider 	wheel 		= m_wheels[i];
			Transform		wheelObject = wheel.transform;
			Transform 		visual 		= m_wheelVisuals[i];
			Vector3 		down 		= wheelObject.rotation * Vector3.down;
			RaycastHit 		hit;

			int layerMask = 1 << LayerMask.NameToLayer("Ground");
			float dist = wheel.suspensionDistance + wheel.radius;

			// The visual is placed at the ground hit minus the radius, or at full suspension
			// extension on a miss; with suspension 0.3, radius 0.5 and a hit at 0.6, the visual
			// sits 0.1 below the collider.
			if (Physics.Raycast (wheelObject.position, down, out hit, dist, layerMask))
			{
				dist 			= hit.distance;
			}

			dist					-= wheel.radius;

			visual.position 		= wheelObject.position + down * dist;

			// rpm*6*dt equals rpm/60*360*dt, which is degrees turned this step.
			visual.RotateAround(Vector3.back, wheel.rpm * 6.0f * Time.fixedDeltaTime);
		}

		// Move Body Height

		m_wheelsObject.localPosition = new Vector3(m_wheelsObject.localPosition.x, -m_bodyHeightCurve.Evaluate(m_bodyHeightRatio), m_wheelsObject.localPosition.z);

		// Rotate Thruster

		Transform thrusterTransform		= m_thrusterObject.transform;
		// Adds m_thrusterRotationAmmount degrees to the current world z angle on every step.
		thrusterTransform.eulerAngles	= new Vector3(thrusterTransform.eulerAngles.x, thrusterTransform.eulerAngles.y, thrusterTransform.eulerAngles.z + m_thrusterRotationAmmount);

		// Apply Force To Mech

		Vector3 thrustForce = dir * m_thrusterPower * m_thrusterForceMultiplier;

		// Mod the speed power, the faster you go in a certain direction, the less force there is

		float hSpeed = m_body.velocity.x * dir.x;
		thrustForce.x *= m_thrustSpeedCurve.Evaluate(hSpeed);

		float vSpeed = m_body.velocity.y * dir.y;
		thrustForce.y *= m_thrustSpeedVertCurve.Evaluate(vSpeed);

		// Move feet based on the wheels. 

		if(m_legFootLeft)
		{
			// The feet copy wheel 0 and wheel 1 in spin and in x,y position while keeping their
			// own z, so they need at least two wheels and two visuals.
			m_legFootLeft.transform.RotateAround(Vector3.back, m_wheels[0].rpm * 6.0f * Time.fixedDeltaTime);

			Vector3 pinBackOffset = Vector3.zero;
			m_legFootLeft.transform.position = new Vector3(m_wheelVisuals[0].position.x, m_wheelVisuals[0].position.y, m_legFootLeft.transform.position.z) + pinBackOffset;
		}

		if(m_legFootRight)
		{
			m_legFootRight.transform.RotateAround(Vector3.back, m_wheels[1].rpm * 6.0f * Time.fixedDeltaTime);

			Vector3 pinBackOffset = Vector3.zero;
			m_legFootRight.transform.position = new Vector3(m_wheelVisuals[1].position.x, m_wheelVisuals[1].position.y, m_legFootRight.transform.position.z) + pinBackOffset;

		}

		// Apply the thrust force. 

		m_body.AddForce(thrustForce, ForceMode.Acceleration);

		// Rotate Arm

		Transform armTransform 		= m_armObject.transform;

		Vector3 magnetOffset = armTransform.localPosition;
		// The vertical offset is taken from the arm's local angle wrapped to 0..360 before this
		// step's rotation is added below.
		magnetOffset.y = m_magnetAngleOffsetY.Evaluate(Mathf.Repeat(armTransform.localEulerAngles.z, 360.0f));
		armTransform.localPosition = magnetOffset;

		armTransform.eulerAngles 	= new Vector3(armTransform.eulerAngles.x, armTransform.eulerAngles.y, armTransform.eulerAngles.z + m_armRotationAmmount * Time.fixedDeltaTime);

		if(m_magnetHangingArmObject != null)
		{
			m_magnetHangingArmObject.MoveRotation(armTransform.rotation);
			m_magnetHangingArmObject.MovePosition(armTransform.position);
		}

		if(m_thrusterHangingArmObject != null)
		{
			m_thrusterHangingArmObject.MoveRotation(thrusterTransform.rotation);
			m_thrusterHangingArmObject.MovePosition(thrusterTransform.position);
		}
	}

	//---------------------------------------------------------------
	public void OnBallGained()
	{
		// Resets the lost timer; together with OnBallLost this makes each timer count from the
		// latest change.
		m_hasBall 				= true;
		m_timeSinceBallLost 	= 0.0f;
	}

	//---------------------------------------------------------------
	public void OnBallLost()
	{
		m_hasBall				= false;
		m_timeSinceBallGained	= 0.0f;
	}
}
