/*
 * Cycles an image through Colors every timer seconds, wrapping to the first, and plays an
 * Animation at random 5 to 29 second intervals.
 */
using UnityEngine;
using UnityEngine.UI;
using Anima2D;

public class ColorChanger : MonoBehaviour
{
	public Color[] Colors;
	public int timer;
	float tm;
	
	public Image image;
	public Animation animation;


	// Update is called once per frame
	void Update ()
	{
		tm -= Time.deltaTime;
		if(tm<0)
		{
			tm = timer;
			if((++cno)>=Colors.Length)
				cno = 0;
			image.color = Colors[cno];
		}
		tm2 -= Time.deltaTime;
		if(tm2<0)
		{
			tm2 = Random.Range(5,30);
			animation.Play();
		}
	}
	
	int cno;
	float tm2;
}
