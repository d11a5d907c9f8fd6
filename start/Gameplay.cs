using QuestionFactory;
using UnityEngine;

/// <summary>The level's screen: the layouts, the question views, the level bands; the question factory.</summary>
public static class Gameplay
{
	/// <summary>Sets what the inspector set on GameplayManager and LayoutManager.</summary>
	public static void Setup(GameplayManager gameplay, LayoutManager layouts)
	{
	}

	/// <summary>The question factory's screen under the canvas.</summary>
	public static QFQuestionFactoryController QuestionFactory(Transform parent)
	{
		return null;
	}
}
