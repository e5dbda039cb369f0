/*
 * Base component with a protected damage value and empty, overridable Unity callbacks for start,
 * frame, late, fixed-step, 2D collision and trigger events.
 */
using UnityEngine;

public class BaseDamageObject : MonoBehaviour 
{
    #region MEMBERS
    protected float fDamage;
    #endregion
	
    // Use this for initialization
    virtual public void Start ()
    {
	
    }
	
    // Update is called once per frame
    virtual public void Update ()
    {
	
    }

    virtual public void LateUpdate()
    {

    }
    
    virtual public void FixedUpdate()
    {

    }

    virtual public void OnCollisionEnter2D(Collision2D coll)
    {

    }

    virtual public void OnTriggerEnter2D(Collider2D coll)
    {

    }
}
