/*
 * Tags an object so that tutorial arrows can find it by Name.
 */
using UnityEngine;

public class TutorialTarget : MonoBehaviour
{
	public string Name;
}
