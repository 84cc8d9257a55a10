/*
 * Holds an inspector-assigned array of sprite renderers and has no behaviour of its own.
 */
using UnityEngine;

public class InstLights : MonoBehaviour
{
	public SpriteRenderer[] sprites;
}
