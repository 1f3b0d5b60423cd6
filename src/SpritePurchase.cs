/*
 * Holds per-language sprite sets for purchase panels and review prompts, loaded once from a prefab
 * into a static instance. The getters index by Data.ConvertLang, so Init must run before them.
 */
using UnityEngine;
using UnityEngine.Events;

public class SpritePurchase : MonoBehaviour
{
	[System.Serializable] 
	public class Purchase
	{
		public	Sprite	text_donate;
		public	Sprite[]	title			=	new Sprite[2];
		public	Sprite[]	sub_titles		=	new Sprite[2];
		public	Sprite[]	texts			=	new Sprite[2];
		public	Sprite[]	cautions		=	new Sprite[2];
		public	Sprite[]	jobs_help		=	new Sprite[2];
	}
	
	[System.Serializable] 
	public class ReviewText
	{
		/// <summary>
		/// Indexed by Review.State.
		/// </summary>
		public	Sprite[]	sprite	=	new Sprite[3];
	}

	/// <summary>
	/// Each array has two entries indexed by Data.ConvertLang; within a Purchase, title is indexed
	/// by FieldSettings.DetailType.
	/// </summary>
	public	Purchase[]		purchases	=	new Purchase[2];
	public	ReviewText[]	reviews		=	new ReviewText[2];

	static	SpritePurchase instance;

	public static void Init( Transform	t )
	{
		if ( instance == null ) {
			instance	=	Utils.Load( "Prefab/Data/SpritePurchase", t ).GetComponent<SpritePurchase>();
		}
	}

	public static Sprite GetReviewText( Data.eLang lang, Review.State state )
	{
		return	instance.reviews[ (int)Data.ConvertLang( lang ) ].sprite[(int)state];
	}

	public static Purchase GetPurcharseText( Data.eLang lang )
	{
		return	instance.purchases[(int)Data.ConvertLang(lang)];
	}
}
