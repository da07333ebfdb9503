/*
 * Drives a roach enemy on each physics step while it is alive. It hops off roaches beneath it, and
 * with the player in sight it faces them and strikes within 0.48 units; after an idle stretch it
 * pushes toward them and jumps when stalled. Forces go to this child's Rigidbody2D, while facing,
 * speed and animation use the parent's. SetLifePoints ignores damage, and KillLifeform freezes the
 * animation after a delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using System.Collections;
using CustomLibrary;
public class RoachController : AbstractVulnerable, ILifeform
{

	public float attackPoints = 20f;
	private int jumpLimit = 30;
	private bool isAlive = true;
	
	MainCharacterController player;
	Rigidbody2D playerRb;
	Rigidbody2D rb;
	Rigidbody2D parentRb;
	Animator anim;
	int jumpCounter;
	int idleCounter;
	int direction;

	// Use this for initialization
	void Start () {
		// A random start staggers hop timing between roaches; the int Range excludes jumpLimit, so
		// this gives 0 to 29.
		jumpCounter = UnityEngine.Random.Range(0, jumpLimit);
		player = Helpers.GetCharacter();
		playerRb = player.GetComponent<Rigidbody2D>();
		rb = GetComponent<Rigidbody2D>();
		parentRb = transform.parent.GetComponent<Rigidbody2D>();
		anim = transform.parent.GetComponent<Animator>();
	}
	
	void FixedUpdate () {
		if(!isAlive)
			return;
		// A parent turned about 180 degrees skips all behaviour and just plays the walk animation
		// at speed 1.
		bool verticalRotation = (transform.parent.rotation.eulerAngles.z > 170 && transform.parent.rotation.eulerAngles.z < 190);

		if(!verticalRotation) {
			// Probes a point 0.3 units straight below the parent for a collider on the Lifeform
			// layer.
			Collider2D colliderBelow = Physics2D.OverlapPoint(transform.parent.position + Quaternion.Euler(0, 0, -90f) * Vector3.right * 0.30f, LayerMask.GetMask("Lifeform"));
			if(colliderBelow != null) {
				if(colliderBelow.CompareTag("Roach")) {
					// A counter at 0 fires a hop with a sideways push of -0.11, 0 or 0.11, because
					// the int Range(-1, 2) excludes 2. Any other value counts up and returns to 0
					// once it passes a random threshold from 15 to 30.
					if(jumpCounter == 0) {
						rb.AddForce(new Vector2(UnityEngine.Random.Range(-1, 2) * 0.11f, 0.9f), ForceMode2D.Impulse);
						jumpCounter++;
					} else {
						jumpCounter++;
						if(jumpCounter > UnityEngine.Random.Range(jumpLimit/2f, jumpLimit))
							jumpCounter = 0;
					}
				}
			}
			
			bool playerHidden = Physics2D.Linecast(transform.position, player.transform.position, LayerMask.GetMask("LevelGeometry"));
			if(!playerHidden) {
				float relativePositionX = player.transform.position.x - transform.position.x;
				direction = relativePositionX < 0? -1: 1;
				if(Mathf.Abs(relativePositionX) < 0.03f)
					direction = 0;
				
				Debug.Log(Mathf.Abs(transform.parent.position.x - player.transform.position.x));
				if(Mathf.Abs(transform.parent.position.x - player.transform.position.x) > 0.2f) {
					if(direction == -1)
						transform.parent.localScale = new Vector3(1f, 1f, 1f);
					if(direction == 1)
						transform.parent.localScale = new Vector3(-1f, 1f, 1f);
				}

				System.Func<bool> attackPlayer = () => {
					if (Vector2.Distance(transform.parent.position, player.transform.position) < 0.48f) {
						anim.SetTrigger("attack");
						player.SetLifePoints(-attackPoints, DamageType.Melee);
						playerRb.velocity = Vector2.zero;
						// Knock-back follows direction, so when the roach is level with the player
						// (direction 0) the player is pushed straight up.
						playerRb.AddForce(new Vector2(40f * direction, 15f));
						rb.velocity = Vector2.zero;
						parentRb.velocity = Vector2.zero;
						idleCounter = 0;
						return true;
					}
					return false;
				};
				
				if(!attackPlayer()) {
					// Stupid jitter fix, hope it works
					idleCounter++;
					// It pushes or jumps only after more than 32 steps without an attack, and each
					// attack resets this count.
					if(idleCounter > 32) {
						
						if(Mathf.Abs(parentRb.velocity.x) <= 2.7f) {
							rb.AddForce(new Vector2(direction * 9f, 0f));
						}


						// Jump if we're blocked
						if(Mathf.Abs(parentRb.velocity.x) < 0.01f) {
							jumpCounter++;
							if(jumpCounter > UnityEngine.Random.Range(jumpLimit/2f, jumpLimit)) {
								jumpCounter = 0;
								rb.AddForce(new Vector2(direction * 0.11f, 0.9f), ForceMode2D.Impulse);
							}
						}
					}
				}
			}
		}

		if(!verticalRotation) {
			anim.SetFloat("speed", Mathf.Abs(parentRb.velocity.x));
		} else {
			anim.SetFloat("speed", 1f);
		}
		
	}

	public float SetLifePoints(float modifier, DamageType damageType)
	{
		return 0;
	}

	public void KillLifeform(float time = 0)
	{
		if(time < 0)
			time = 0;
		StartCoroutine(DieAfter(time));
	}

	IEnumerator DieAfter(float time)
	{
		yield return new WaitForSeconds(time);
		isAlive = false;
		anim.speed = 0;
	}

	void OnDrawGizmos()
	{
	}
}
