/*
 * Loads the shared game settings asset from Resources on first use and caches it for later calls.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Config")]
public class Config : ScriptableObject
{
	public GameObject patternPrefab;
	public GameObject musicSourcePrefab;
	public AnimationCurve animCurve;

	static Config _instance;

	public static Config I
	{
		get
		{
			// Unity's boolean test is false for null or destroyed assets, so either case loads the
			// asset again.
			if(_instance)
			{
				return _instance;
			}
			
			_instance = (Config)Resources.Load<ScriptableObject>("Config");
			
			return _instance;
			
		}
	}
}
