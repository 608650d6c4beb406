using UnityEngine;
using System.Collections;

public class SoldierAnimator : MonoBehaviour {
	//wrapper for animation states and parameters
	protected Animator animator;

	//secondary info to avoid manipulating animator parameters every tick
	private bool isWalking;

	private void Start () {
		animator = GetComponent<Animator>();

		StartCoroutine(SetupAnimation());
	}

	private IEnumerator SetupAnimation() {
		//randomize!
		animator.speed = Random.Range(0, 20000);
		//wait for a moment
		yield return new WaitForSeconds(0.05f);
		//restore normal speed
		animator.speed = 1f;
	}

	private void Update () {
		//update animations
		bool wasWalking = isWalking;
		isWalking = Mathf.Abs(transform.parent.GetComponent<Rigidbody2D>().velocity.x) > 0.1f;
		animator.SetFloat("hSpeed", Mathf.Abs(transform.parent.GetComponent<Rigidbody2D>().velocity.x));

		if (isWalking != wasWalking) {
			StartCoroutine(SetupAnimation());
		}
	}

	public void DoAttack() {
		animator.SetBool("attacking", true);
	}

	public void ClearAttack() {
		animator.SetBool("attacking", false);
	}
}
