/*
 * Drives the look of one note in one of two modes, chosen by GlobalVars.instance.use2dNotes. In 3D
 * it recolours meshes by sliding their UVs, and in 2D it swaps sprites loaded by name from
 * SpriteCache. ShiftUVs and ShiftUV keep a copy of each mesh's UVs and add offsets to it
 * cumulatively, so SetFixedColors removes its previous offsets before applying new ones. Hold
 * notes and hold connectors leave out the spin layer. The class also sets layer visibility by
 * distance, sort order by angle, the LOD level, and rigidbody physics for the explosion.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using StringBuilderExtensionMethods;
using TMPro;

[Serializable]
public class NoteDisplay : MonoBehaviour
{
	public bool holdNote;
	public bool holdConnector;

	public TextMeshPro noteText;

	
	// VISAGE;
	public Renderer [] frameRenderers;
	
	public Renderer [] faceRenderers;
	public MeshFilter [] faceMeshFilters;
	public SpriteRenderer faceSprite;
	/// <summary>
	/// Array lengths set how many sprites RequestSpritesForDisplay loads per layer, and
	/// SetFixedColors2D indexes them by note type.
	/// </summary>
	public Sprite [] faceSprites = new Sprite[5];
	
	public Transform[] spinTransforms;
	public Renderer [] spinRenderers;
	public MeshFilter [] spinMeshFilters;
	public SpriteRenderer spinSprite;
	/// <summary>
	/// Slots 0-4 and 5-8 hold two spin sets, and the last slot holds the single sprite used for
	/// timing 12 and timings above 16.
	/// </summary>
	public Sprite [] spinSprites = new Sprite[10];
	
	public Transform[] bubbleTransforms;
	public Renderer [] bubbleRenderers;
	public MeshFilter [] bubbleFilters;
	public SpriteRenderer bubbleSprite;
	public Sprite [] bubbleSprites = new Sprite[6];

	
	public Renderer [] backRenderers;
	public MeshFilter [] backMeshFilters;
	public SpriteRenderer backSprite;
	public Sprite [] backSprites = new Sprite[5];

	
	public Transform cachedTransform;
	public Rigidbody cachedRigidBody;
	public LODGroup cachedLODGroup;


	/// <summary>
	/// Parallel lists: meshes[i] is a mesh whose UVs have been shifted, and meshUVs[i] is the UV
	/// array that ShiftUV keeps offsetting for it.
	/// </summary>
	List<Mesh> meshes = new List<Mesh>();
	List<Vector2 []> meshUVs = new List<Vector2 []>();

	bool noUVs;
	
	/// <summary>
	/// Offsets last applied by SetFixedColors, subtracted on its next call so that colours do not
	/// stack.
	/// </summary>
	float prevXSpinOffset;
	float prevXOffset;
	float prevYOffset;

	/// <summary>
	/// -1 matches no sheet selection, so the first RequestSpritesForDisplay call always loads.
	/// </summary>
	int lastSpritesLoaded = -1;

public virtual void Awake ()
{
	if (GlobalVars.instance.use2dNotes)
		return;

	// Zero-offset shifts leave the UVs unchanged but register each mesh and its starting UVs in
	// the cache; only the spin call depends on the hold flags.
	if (!holdNote && !holdConnector)
		ShiftUVs (spinMeshFilters, 0, 0);
		
		ShiftUVs (backMeshFilters, 0, 0);
		ShiftUVs (faceMeshFilters, 0, 0);
	}
	
	
	public virtual void ResetLODInfo()
	{
		// Forces the last LOD level.
		if (cachedLODGroup != null)
			ForceLOD(cachedLODGroup.lodCount-1);
	}
	
	
	public virtual int GetLODMax()
	{
		return (cachedLODGroup != null)? (cachedLODGroup.lodCount-1) : 0;
	}
	
	
	/// <summary>
	/// Only the upper bound is clamped, so a negative value reaches LODGroup.ForceLOD, where a
	/// negative index returns to automatic selection.
	/// </summary>
	public virtual void ForceLOD (int newLOD)
	{
		if (cachedLODGroup != null)
		{
			if (newLOD > cachedLODGroup.lodCount-1)
				newLOD = cachedLODGroup.lodCount-1;
			
			cachedLODGroup.ForceLOD(newLOD);
		}
	}

	
	public virtual void ShiftColor (float direction)
	{
		if (GlobalVars.instance.use2dNotes)
			return;

		if (!noUVs) 
		{
			// One step is 102/512 ≈ 0.199 in UV x, so direction -1 moves one step left; the prev
			// offsets are not updated here.
			float spinOffset = 102 / 512.0f * direction;
			
			if (!holdNote && !holdConnector)
				ShiftUVs (spinMeshFilters, spinOffset, 0);
				
			ShiftUVs (backMeshFilters, spinOffset, 0);
			ShiftUVs (faceMeshFilters, spinOffset, 0);
		} 
	}
	
	/// <summary>
	/// Example for a spinning normal note: noteType 2 with timing 16 picks spinSprites[7], timing
	/// 12 picks the last slot and the last bubble, and any other timing picks spinSprites[2].
	/// </summary>
	public virtual void SetFixedColors2D(int noteType, int timing)
	{
		faceSprite.sprite = faceSprites[noteType];
		backSprite.sprite = backSprites[noteType];

		if (bubbleSprite != null)
			bubbleSprite.sprite = bubbleSprites[noteType];

		// Restores the order that SetExplosionPhysics raises to 12.
		if (backSprite != null)
			backSprite.sortingOrder = 9;

		if (!holdNote && !holdConnector)
		{
			if (GlobalVars.instance.spinningNotes)
			{
				if (timing == 12 || timing > 16)
				{
					spinSprite.sprite = spinSprites[spinSprites.Length-1];

					if (bubbleSprite != null)
						bubbleSprite.sprite = bubbleSprites[bubbleSprites.Length-1];
				}
				else if (GlobalVars.instance.spinningNotes && timing == 16)
				{
					spinSprite.sprite = spinSprites[noteType+5];
				}
				else if (GlobalVars.instance.spinningNotes)
				{	
					spinSprite.sprite = spinSprites[noteType];
				}
			}
		}
		else
		{
			// Hold notes and connectors show no spin sprite.
			if (spinSprite != null)
				spinSprite.sprite = null;
		}
	}
	
	/// <summary>
	/// In 3D it works in steps of 102/512 ≈ 0.199. With noteType 2 and timing 8, faceOffset and
	/// spinOffset are ≈ 0.398 and rowOffset is 0. Timing 12 or above 16 moves spin to column 4 (≈
	/// 0.797) and one row up (+0.199), and timing 16 keeps the note's column but moves one row
	/// down.
	/// </summary>
	public virtual void SetFixedColors (int noteType, int timing)
{
	if (GlobalVars.instance.use2dNotes)
		SetFixedColors2D(noteType, timing);
	
	else if (!noUVs) 
	{
		float faceOffset = 0;
		float spinOffset = 0;
		float rowOffset = 0;
		
		float SHIFT_DIVIDE = 102f;
		
		float offsetInterval = noteType;
		
		if (timing == 12 || timing > 16)
		{
			offsetInterval = 4;
			rowOffset = SHIFT_DIVIDE / 512.0f;
		}
		else if (timing == 16)
			rowOffset = -(SHIFT_DIVIDE / 512.0f);
		
		spinOffset = SHIFT_DIVIDE / 512.0f * offsetInterval;
		faceOffset = SHIFT_DIVIDE / 512.0f * noteType;
		
		// The cached UVs carry every earlier shift, so the previous offsets are subtracted first;
		// without this step the colours would add up across calls.
		if (!holdNote && !holdConnector)
			ShiftUVs (spinMeshFilters, -prevXSpinOffset, -prevYOffset);
			
		ShiftUVs (backMeshFilters, -prevXOffset, 0);
		ShiftUVs (faceMeshFilters, -prevXOffset, 0);
		
		prevXSpinOffset = spinOffset;
		prevXOffset = faceOffset;
		prevYOffset = rowOffset;
		
		if (!holdNote && !holdConnector)
			ShiftUVs (spinMeshFilters, spinOffset, rowOffset);
			
		ShiftUVs (backMeshFilters, faceOffset, 0);
		ShiftUVs (faceMeshFilters, faceOffset, 0);
	}
}
	
	/// <summary>
	/// In 2D it changes the sheet, reloads the sprites and then recolours. In 3D it only swaps the
	/// texture of the shared note material, which affects every note using that material.
	/// </summary>
	public virtual void ChangeNoteSkin (int skinSelection, int noteType, int timing)
{
	if (GlobalVars.instance.use2dNotes)
	{
		SpriteCache.SelectSheet(skinSelection);
		RequestSpritesForDisplay();
		SetFixedColors(noteType, timing);
	}
	else if (!noUVs)
		Assets.instance.noteMaterial.mainTexture = Assets.instance.skinTextures[skinSelection];
}
	
	public virtual void RequestSpritesForDisplay ()
{
	// Reloads only when the selected sheet has changed since the last load.
	if (SpriteCache.selection != lastSpritesLoaded)
	{
		StringBuilder text = new StringBuilder();
		
		int i = 0;
		
		// Names are built from the layer and index, and each loop shows its first sprite right
		// away. Spinning normal notes load bubble, spin, face and back sets, and non-spinning ones
		// use complete face sprites instead. Hold notes use hold faces, and connectors use their
		// own face and back sets.
		if (!holdConnector && !holdNote)
		{
			if (GlobalVars.instance.spinningNotes)
			{
				for (i = 0; i < bubbleSprites.Length; i++)
				{
					text.Clear();
					text.AppendFormat("notes2D_0_bubble_{0}", i);
					bubbleSprites[i] = SpriteCache.RequestSprite(text.ToString()); 
					
					if (i == 0 && bubbleSprite != null)
						bubbleSprite.sprite = bubbleSprites[i];
				}
				
				for (i = 0; i < spinSprites.Length; i++)
				{
					text.Clear();
					
					// Example: i 0-4 give "notes2D_0_spin4_i", i 5-8 give "notes2D_0_spin8_(i-5)",
					// and the last slot gets the spin16 sprite.
					if (i == spinSprites.Length-1)
						text.Append("notes2D_0_spin16");
					else
					{
						int offset = 4;
						
						if (i > 4)
							offset += 4;
						
						text.AppendFormat("notes2D_0_spin{0}_{1}", offset, i <= 4 ? i : i-5);
					}
					
					spinSprites[i] = SpriteCache.RequestSprite(text.ToString());

					// A missing sprite is only logged, and the null stays in the array.
					if (spinSprites[i] == null)
						Debug.Log(text.ToString());

					if (i == 0)
						spinSprite.sprite = spinSprites[i];
				}
				
				for (i = 0; i < faceSprites.Length; i++)
				{
					text.Clear();
					text.AppendFormat("notes2D_0_face_{0}", i);
					faceSprites[i] = SpriteCache.RequestSprite(text.ToString()); 

					if (i == 0)
						faceSprite.sprite = faceSprites[i];
				}
				
				for (i = 0; i < backSprites.Length; i++)
				{
					text.Clear();
					text.AppendFormat("notes2D_0_back_{0}", i);
					backSprites[i] = SpriteCache.RequestSprite(text.ToString()); 

					if (i == 0)
						backSprite.sprite = backSprites[i];
				}           
			}
			else
			{
				for (i = 0; i < faceSprites.Length; i++)
				{
					text.Clear();
					text.AppendFormat("notes2D_0_complete_{0}", i);
					faceSprites[i] = SpriteCache.RequestSprite(text.ToString()); 

					if (i == 0)
						faceSprite.sprite = faceSprites[i];
				}
				
				for (i = 0; i < bubbleSprites.Length; i++)
				{
					text.Clear();
					text.AppendFormat("notes2D_0_bubble_{0}", i);
					bubbleSprites[i] = SpriteCache.RequestSprite(text.ToString());

					if (i == 0 && bubbleSprite != null)
						bubbleSprite.sprite = bubbleSprites[i];
				}
				
				for (i = 0; i < backSprites.Length; i++)
				{
					text.Clear();
					text.AppendFormat("notes2D_0_back_{0}", i);
					backSprites[i] = SpriteCache.RequestSprite(text.ToString()); 

					if (i == 0)
						backSprite.sprite = backSprites[i];
				}
			}
		}
		
		if (holdNote)
		{
			for (i = 0; i < faceSprites.Length; i++)
			{
				text.Clear ();
				text.AppendFormat ("notes2D_0_hold_{0}", i);
				faceSprites [i] = SpriteCache.RequestSprite (text.ToString ());
					
				if (i == 0)
					faceSprite.sprite = faceSprites[i];
			}
			
			for (i = 0; i < bubbleSprites.Length; i++)
			{
				text.Clear ();
				text.AppendFormat ("notes2D_0_bubble_{0}", i);
				bubbleSprites [i] = SpriteCache.RequestSprite (text.ToString ());
					
				if (i == 0) 
					bubbleSprite.sprite = bubbleSprites [i];
			}
			
			for (i = 0; i < backSprites.Length; i++)
			{
				text.Clear();
				text.AppendFormat ("notes2D_0_back_{0}", i);
				backSprites [i] = SpriteCache.RequestSprite (text.ToString()); 
					
				if (i == 0)
					backSprite.sprite = backSprites[i];
			}
		} 
		
		if (holdConnector)
		{
			for (i = 0; i < faceSprites.Length; i++)
			{
				text.Clear ();
				text.AppendFormat ("notes2D_0_conFace_{0}", i);
				faceSprites [i] = SpriteCache.RequestSprite (text.ToString ());
					
				if (i == 0) 
					faceSprite.sprite = faceSprites[i];
			}
				
			for (i = 0; i < backSprites.Length; i++)
			{
				text.Clear ();
				text.AppendFormat ("notes2D_0_conBack_{0}", i);
				backSprites [i] = SpriteCache.RequestSprite (text.ToString ());
					
				if (i == 0) 
					backSprite.sprite = backSprites[i];
			}
		}

		lastSpritesLoaded = SpriteCache.selection;
	}
}
	
public virtual void ShiftUVs (MeshFilter[] uvFilters, float xOffset, float yOffset)
{
	if (!noUVs && !GlobalVars.instance.use2dNotes) 
	{
		// Reading MeshFilter.mesh gives the filter its own mesh instance, so the meshes this note
		// shifts are tracked separately.
		for (int i = 0; i < uvFilters.Length; i++)
			ShiftUV(uvFilters[i].mesh, xOffset, yOffset);
	}
}

public virtual void ShiftUV(Mesh uvMesh, float xOffset, float yOffset)
{
	if (!noUVs && !GlobalVars.instance.use2dNotes)
	{
		// The lookup is a linear search by reference.
		int index = meshes.IndexOf(uvMesh);
		
		if (index == -1)
		{    
			meshes.Add(uvMesh);
			meshUVs.Add(uvMesh.uv);
			
			index = meshUVs.Count-1;
		}
		
		// The cached array is edited in place and written back, so the cache, not the mesh, holds
		// the running total of all shifts.
		Vector2 [] newUVs = meshUVs[index];
		
		for (int i = 0; i < newUVs.Length; i++)
		{   
			newUVs[i] = new Vector2(newUVs[i].x + xOffset, newUVs[i].y + yOffset);
		}
		
		uvMesh.uv = newUVs;
	}
}
	
/// <summary>
/// Destroys the mesh instances collected by ShiftUV; the lists keep their references.
/// </summary>
public virtual void DestroyMeshes ()
{
	for (int i = 0; i < meshes.Count; i++)
	{
		Destroy(meshes[i]);
	}
}
	
	public virtual void SetExplosionPhysics (Vector3 noteExplodeVector)
{
	if (GlobalVars.instance.use2dNotes && backSprite != null)
		backSprite.sortingOrder = 12;
	
	// Turns the body dynamic for the explosion.
	if (cachedRigidBody != null)
	{
		cachedRigidBody.useGravity = true;
		cachedRigidBody.isKinematic = false;
		// Zeroing velocity before a VelocityChange force makes the resulting velocity equal
		// noteExplodeVector whatever the mass.
		cachedRigidBody.velocity = Vector3.zero;
		cachedRigidBody.AddForce(noteExplodeVector, ForceMode.VelocityChange);
		cachedRigidBody.maxAngularVelocity = 100;
		cachedRigidBody.AddTorque(Vector3.forward * RenderOptions.instance.noteExplodeSpin, ForceMode.VelocityChange);
		
		// -1 hands the LOD choice back to the LODGroup.
		ForceLOD(-1);
	}
}
	
/// <summary>
/// Returns the body to kinematic, gravity-free and motionless with collisions off, but leaves LOD
/// and sort order as they are.
/// </summary>
public virtual void ResetPhysics ()
{
	if (cachedRigidBody != null)
	{
		cachedRigidBody.detectCollisions = false;
		cachedRigidBody.isKinematic = true;
		cachedRigidBody.useGravity = false;
		cachedRigidBody.velocity = Vector3.zero;
		cachedRigidBody.angularVelocity = Vector3.zero;
	}
}
	
/// <summary>
/// Example: an angle of 40 gives bubble 14 and text 15, 60 gives 7 and 0, and 20 gives bubble 7 and
/// text 15.
/// </summary>
public virtual void UpdateSortOrder (float visibleAngle)
{
	if (!holdConnector && GlobalVars.instance.use2dNotes && bubbleSprite != null)
		bubbleSprite.sortingOrder = visibleAngle > 57f || visibleAngle < 25f ? 7 : 14;

	if (GlobalVars.instance.use2dNotes && noteText != null)
		noteText.sortingOrder = visibleAngle > 57f ? 0 : 15;
}

/// <summary>
/// Comparisons use NoteDistance's underlying values. Face, spin and bubble show up to front, back
/// shows at any distance except front, frame shows up to midrange, and exploded hides them all. In
/// 3D, edit mode forces face, back, spin and frame renderers on.
/// </summary>
public virtual void UpdateVisibleMeshes (NoteDistance noteDistance, bool exploded)
{
	int i = 0;
	
	if (GlobalVars.instance.use2dNotes)
	{
		faceSprite.enabled = !(noteDistance > NoteDistance.front || exploded);
		
		if (noteText != null)
			noteText.gameObject.SetActive(faceSprite.enabled);
		
		backSprite.enabled = !(noteDistance == NoteDistance.front || exploded);
		
		if (!holdConnector && !holdNote && GlobalVars.instance.spinningNotes && spinSprite != null)
			spinSprite.enabled = !(noteDistance > NoteDistance.front || exploded);

		if (!holdConnector && bubbleSprite != null)
			bubbleSprite.enabled = noteDistance <= NoteDistance.front && !exploded;
	}
	else
	{
		for (i = 0; i < faceRenderers.Length; i++)
		{
			faceRenderers[i].enabled = !(noteDistance > NoteDistance.front || exploded);
			
			// The text follows the computed face state, before the edit-mode override.
			if (noteText != null)
				noteText.gameObject.SetActive(faceRenderers[i].enabled);
			
			if (GlobalVars.editMode)
				faceRenderers[i].enabled = true;
		}
		
		for (i = 0; i < backRenderers.Length; i++)
		{
			backRenderers[i].enabled = !(noteDistance == NoteDistance.front || exploded);
			
			if (GlobalVars.editMode)
				backRenderers[i].enabled = true;
		}
		
		if (!holdConnector && !holdNote)
		{
			for (i = 0; i < spinRenderers.Length; i++)
			{
				spinRenderers[i].enabled = !(noteDistance > NoteDistance.front || exploded);
				
				if (GlobalVars.editMode)
					spinRenderers[i].enabled = true;
			}
		}
		
		if (!holdConnector)
		{
			for (i = 0; i < frameRenderers.Length; i++)
			{
				frameRenderers[i].enabled = !(noteDistance > NoteDistance.midrange || exploded);
				
				if (GlobalVars.editMode)
					frameRenderers[i].enabled = true;
			}
		}
	}
}
}
