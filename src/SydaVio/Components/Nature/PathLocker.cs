/*
 * Marks the path-grid cells under an entity's solid colliders as locked through PathLockerService
 * and releases them when the entity unloads or is unlocked. Awake collects the child colliders,
 * and OnLoad locks them unless the config's "isLockPath" is false. Box colliders lock a sampled
 * grid over their footprint, while capsule and sphere colliders lock only a ring near their edge.
 * Every locked cell is recorded in m_LockedCells, which is the only record used to unlock them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SydaVio.Core;
using SydaVio.Services;
using SydaVio;
using Apex.WorldGeometry;

namespace SydaVio.Components.Nature
{
public class PathLocker:BaseComponent
{

	private Collider[] m_Colliders;
	public override void Awake()
	{
		base.Awake();
		{
			m_Colliders = GetComponentsInChildren<Collider>();
		}
	}
	public override void OnUpdate()
	{
		base.OnUpdate();
	}
	public void SetLock()
	{
		// Triggers and colliders whose name starts with "ignore" are skipped; only box, capsule
		// and sphere colliders lead to locks.
		for(int i = 0; i < m_Colliders.Length; i++)
		{
			if(!m_Colliders[i].isTrigger && !m_Colliders[i].name.StartsWith("ignore"))
			{
				if(m_Colliders[i] is BoxCollider)
				{
					LockBoxCollider((m_Colliders[i] as BoxCollider));
				}
				else if(m_Colliders[i] is CapsuleCollider)
				{
					LockRadiusCollider(m_Colliders[i], (m_Colliders[i] as CapsuleCollider).radius, (m_Colliders[i] as CapsuleCollider).center);
				}
				else if(m_Colliders[i] is SphereCollider)
				{
					LockRadiusCollider(m_Colliders[i], (m_Colliders[i] as SphereCollider).radius, (m_Colliders[i] as SphereCollider).center);
				}
			}
		}
	}
	public override void OnLoad(SydaVio.Zentevel.WorldStream.Grid.SpaceStorage storage)
	{
		base.OnLoad(storage);
		{
			// With no config value the path is locked.
			if(Entity.config.GetBool("isLockPath", true) == true)
			{
				SetLock();
			}
		}
	}
	public void UpdateLockPath()
	{
		// Releases the current cells first, then collects the colliders again, so a changed
		// hierarchy gets locked afresh.
		UnlockPath();
		m_Colliders = GetComponentsInChildren<Collider>();
		SetLock();
	}
	public void UnlockPath()
	{
		UnlockPath(null);
	}
	public void UnlockPath(string flagNoMatter)
	{
		// Also writes false to "isLockPath", so a later OnLoad for this entity will not lock.
		Entity.config.Set<bool>("isLockPath", false);
		foreach(Cell cell in m_LockedCells)
		{
			GameController.Service<PathLockerService>().LockCell(cell, false);
		}
		m_LockedCells.Clear();
	}
	public override void OnUnload()
	{
		base.OnUnload();
		{
			// Unlike UnlockPath, leaves "isLockPath" as it is, so the cells are locked again on
			// the next load.
			foreach(Cell cell in m_LockedCells)
			{
				GameController.Service<PathLockerService>().LockCell(cell, false);
			}
			m_LockedCells.Clear();
		}
	}
	/// <summary>
	/// Each cell is added once, so it is locked once and released once even when colliders overlap.
	/// </summary>
	private List<Cell> m_LockedCells = new List<Cell>();
	private void LockBoxCollider(BoxCollider bc)
	{
		PathLockerService pathLocker = GameController.Service<PathLockerService>();
		Vector3 pos = transform.position;
		pos.y = 50;
		// The grid is looked up at the entity's x/z with a fixed height of 50, not at its real
		// height.
		IGrid grid = GridManager.instance.GetGrid(pos);
		if(bc != null && grid != null)
		{
			// By these names, min_y/max_y span the box's local x and min_x/max_x span its local z.
			var min_y = bc.center.x - bc.size.x / 2;
			var max_y = bc.center.x + bc.size.x / 2;
			var min_x = bc.center.z - bc.size.z / 2;
			var max_x = bc.center.z + bc.size.z / 2;
			float i, j;
			// Step in local units: at scale (1,1,1), magnitude ≈1.732, so the step is ≈0.115; a
			// box whose size magnitude is over 5 uses 0.9 instead.
			float size = 0.2f / bc.transform.localScale.magnitude;
			if(bc.size.magnitude > 5)
			{
				size = 0.9f;
			}
			for(i = min_y; max_y >= i; i += size)
			{
				for(j = min_x; max_x >= j; j += size)
				{
					Vector3 workPos = bc.transform.TransformPoint(new Vector3(i, 0, j));
					// Each sample is moved onto the terrain height before its grid cell is taken.
					workPos.y = GameController.instance.worldFacade.GetHeight(workPos.x, workPos.z);
					Cell cell = grid.GetCell(workPos);
					if(cell != null)
					{
						if(!m_LockedCells.Contains(cell))
						{
							m_LockedCells.Add(cell);
							pathLocker.LockCell(cell, true);
						}
					}
				}
			}
		}
	}
	private void LockRadiusCollider(Collider c, float radius, Vector3 offset)
	{
		IGrid grid = GridManager.instance.GetGrid(new Vector3(transform.position.x, 50, transform.position.z));
		PathLockerService pathLocker = GameController.Service<PathLockerService>();
		if(grid != null)
		{
			var min_x = offset.x - radius;
			var max_x = offset.x + radius;
			var min_z = offset.z - radius;
			var max_z = offset.z + radius;
			float i, j;
			float size;
			size = 0.2f / c.transform.localScale.magnitude;
			// A scaled radius over 5 or an x scale over 3 switches to the coarse 0.9 step.
			if(radius * c.transform.localScale.x > 5)
			{
				size = 0.9f;
			}
			if(c.transform.localScale.x > 3)
			{
				size = 0.9f;
			}
			for(i = min_x; max_x >= i; i += size)
			{
				for(j = min_z; max_z >= j; j += size)
				{
					float d = Vector2.Distance(new Vector2(i, j), new Vector2(offset.x, offset.z));
					// Keeps a ring three steps wide inside the edge: radius 2 with step 0.1 locks
					// points between 1.7 and 2 from the centre.
					if(d < radius && d > radius - (size * 3))
					{
						Vector3 workPos = c.transform.TransformPoint(new Vector3(i, 0, j));
						workPos.y = GameController.instance.worldFacade.GetHeight(workPos.x, workPos.z);
						Cell cell = grid.GetCell(workPos);
						if(cell != null)
						{
							if(!m_LockedCells.Contains(cell))
							{
								m_LockedCells.Add(cell);
								pathLocker.LockCell(cell, true);
							}
						}
					}
				}
			}
		}
	}
}

}
