/*
 * Lays out a group of units in the formation loaded from the "Group" data, then reports each
 * unit's target position and facing through a callback. Init copies the units and stores the
 * matrix and navmesh area in static fields. Assign then runs its steps in a fixed order:
 * provisional slot positions, filling slots by kind and priority, swaps that shorten walking
 * distance, size-based packing in local space, transform to world, and navmesh clipping. Each step
 * reads what the one before left in the shared rows, so the order matters. Every piece of state is
 * static and reused, so each Init overwrites the previous layout.
 */
using System;
using System.Collections.Generic;
using GOAP;
using UnityEngine;

namespace Formation
{
	public static class Default
	{      
		#region Nested Classes/Structs
		/// <summary>
		/// Runtime copy of one data row; centerPos holds the row offset, local after AlignOffsets
		/// and world after TransformPositions.
		/// </summary>
		private class Row
		{
			public Placeholder[] placeholders;
			public Vector3 centerPos;

			public Row(GroupFormationData.Row row)
			{
				var count = row.placeholders.Length;
				placeholders = new Placeholder[count];
				for (var i = 0; i < count; i++)
				{
					placeholders[i] = new Placeholder(row.placeholders[i]);
				}
			}
		}

		/// <summary>
		/// fillPriority and availableKind come from data, while unit and position are rewritten on
		/// every Init; the 2D position's y is the front-to-back axis.
		/// </summary>
		private class Placeholder
		{
			public int fillPriority;
			public EUnitKind[] availableKind;
			public IUnitDataProvider unit;
			public Vector2 position;

			public Placeholder(GroupFormationData.Placeholder placeholder)
			{
				fillPriority = placeholder.fillPriority;
				var count = placeholder.kind.Length;
				availableKind = new EUnitKind[count];
				for (var i = 0; i < count; i++)
				{
					availableKind[i] = placeholder.kind[i];
				}
			}
		}
		#endregion

		private static Row[] rows;
		private static float nextRowInterval;
		private static float nextColumnInterval;
		private static float emptyPlaceholderWidth;
		/// <summary>
		/// One list per unit kind, indexed by the kind's integer value, reused by OptimizePositions
		/// to group occupied slots.
		/// </summary>
		private static List<Placeholder>[] kindPlaceholders;
		private static List<IUnitDataProvider> units;
		private static Matrix4x4 localToWorldMatrix;
		private static int area;

		/// <summary>
		/// Runs once; lists are pre-sized (4000 units, 15 slots per kind) so they rarely regrow.
		/// </summary>
		static Default()
		{
			units = new List<IUnitDataProvider>(4000);
			var count = 6;
			kindPlaceholders = new List<Placeholder>[count];
			for (var i = 0; i < count; i++)
				kindPlaceholders[i] = new List<Placeholder>(15);
			var data = GroupFormationData.Load("Group");
			count = data.rows.Length;
			rows = new Row[count];
			for (var i = 0; i < count; i++)
				rows[i] = new Row(data.rows[i]);
			nextRowInterval = data.nextRowInterval;
			nextColumnInterval = data.nextUnitInterval;
			emptyPlaceholderWidth = data.emptyPlaceholderWidth;
		}

		public static void Init(List<UnitModel> units, Matrix4x4 localToWorldMatrix, int area,
			Action<IUnitDataProvider, Vector2, Vector2> functor)
		{
			// The parameter shadows the static list, hence the Default prefix; the static copy is
			// emptied and refilled each call.
			Default.units.Clear();
			var count = units.Count;
			for (var i = 0; i < count; i++)
			{
				Default.units.Add(units[i]);
			}

			Default.localToWorldMatrix = localToWorldMatrix;
			Default.area = area;

			Assign();
			Call(functor);
		}

		private static void Assign()
		{
			Clear();
			FillPlaceholders();
			OptimizePositions();
			AlignOffsets();
			TransformPositions();
			CheckCollisions();
		}
		
		private static void Clear()
		{
			// Provisional world positions spaced 50 sideways and 20 back per row, centred on the
			// row; e.g. 4 slots sit at -100, -50, 0 and 50. Only OptimizePositions reads them
			// before AlignOffsets replaces them.
			Vector3 halfWidth = Vector3.right * 50f, rowInterval = Vector3.forward * 20f;
			for (var rowNum = rows.Length - 1; rowNum >= 0; rowNum--)
			{
				var row = rows[rowNum];
				row.centerPos = Vector3.zero;
				var placeholderCount = row.placeholders.Length;
				for (var placeholderNum = 0; placeholderNum < placeholderCount; placeholderNum++)
				{
					var placeholder = row.placeholders[placeholderNum];
					placeholder.unit = null;
					placeholder.position = localToWorldMatrix
						.MultiplyPoint3x4(halfWidth * (placeholderNum - placeholderCount / 2f) - rowInterval * rowNum)
						.ConvertPos();
				}
			}
		}

		private static void FillPlaceholders()
		{
			var count = units.Count;
			for (var i = 0; i < count; i++)
			{
				var unit = units[i];
				var placeholder = GetFreePlaceholder(unit.Kind);
				placeholder.unit = unit;
			}
		}

		/// <summary>
		/// Scans free slots in row order. Any slot accepting the kind beats every slot that
		/// doesn't; among equals the higher fillPriority wins and ties keep the earliest. Returns
		/// null when every slot is taken.
		/// </summary>
		private static Placeholder GetFreePlaceholder(EUnitKind kind)
		{
			Placeholder res = null, secondRes = null;
			var rowCount = rows.Length;
			for (var rowNum = 0; rowNum < rowCount; rowNum++)
			{
				var placeholders = rows[rowNum].placeholders;
				var placeholderCount = placeholders.Length;
				for (var placeholderNum = 0; placeholderNum < placeholderCount; placeholderNum++)
				{
					var placeholder = placeholders[placeholderNum];
					if (placeholder.unit != null)
						continue;
					if (placeholder.availableKind.Contains(kind))
					{
						if (res == null || res.fillPriority < placeholder.fillPriority)
							res = placeholder;
					}
					else if (res == null)
					{
						if (secondRes == null || secondRes.fillPriority < placeholder.fillPriority)
							secondRes = placeholder;
					}
				}
			}

			return res ?? secondRes;
		}

		/// <summary>
		/// Within each kind, swaps the units of two slots when that lowers the summed unit-to-slot
		/// distance; e.g. A at (0,0) in a slot at (10,0) and B at (10,0) in a slot at (0,0) sum 20,
		/// swapped 0. At most 10 passes, ending early after a pass with no swap.
		/// </summary>
		private static void OptimizePositions()
		{
			for (var i = kindPlaceholders.Length - 1; i >= 0; i--)
				kindPlaceholders[i].Clear();
			for (var rowNum = rows.Length - 1; rowNum >= 0; rowNum--)
			{
				var placeholders = rows[rowNum].placeholders;
				for (var placeholderNum = placeholders.Length - 1; placeholderNum >= 0; placeholderNum--)
				{
					var placeholder = placeholders[placeholderNum];
					if (placeholder.unit != null)
					{
						kindPlaceholders[(int) placeholder.unit.Kind].Add(placeholder);
					}
				}
			}

			for (var i = kindPlaceholders.Length - 1; i >= 0; i--)
			{
				var placeholders = kindPlaceholders[i];
				var count = placeholders.Count;
				bool changedOrder;
				var repeatCount = 10;
				do
				{
					changedOrder = false;
					for (var j = 0; j + 1 < count; j++)
					{
						var placeholder1 = placeholders[j];
						var position1 = placeholder1.unit.PositionV2;
						var sqrDistance = Vector2.Distance(placeholder1.position, position1);
						for (var k = j + 1; k < count; k++)
						{
							var placeholder2 = placeholders[k];
							var position2 = placeholder2.unit.PositionV2;
							var sqrDistance2 = Vector2.Distance(placeholder2.position, position2);
							var sqrDistance1_2 = Vector2.Distance(placeholder1.position, position2);
							var sqrDistance2_1 = Vector2.Distance(placeholder2.position, position1);
							if (sqrDistance + sqrDistance2 > sqrDistance2_1 + sqrDistance1_2)
							{
								// Slot j now holds the other unit, so its reference distance and
								// position must follow before later k are compared.
								sqrDistance = sqrDistance1_2;
								position1 = position2;
								
								var unit = placeholder1.unit;
								placeholder1.unit = placeholder2.unit;
								placeholder2.unit = unit;

								changedOrder = true;
							}
						}
					}

					repeatCount--;
				} while (changedOrder && repeatCount > 0);
			}
		}

		/// <summary>
		/// Rebuilds positions from each unit's line size: x packs units left to right, y steps back
		/// by row depth, and spaceLength sums the depth of earlier rows that had units.
		/// </summary>
		private static void AlignOffsets()
		{
			var spaceLength = 0f;
			var rowCount = rows.Length;
			for (var rowNum = 0; rowNum < rowCount; rowNum++)
			{
				var row = rows[rowNum];
				var placeholders = row.placeholders;
				var placeholderCount = placeholders.Length;
				var widthSpace = 0f;
				row.centerPos.z = -spaceLength;
				var emptyPlaceholderCount = 0;
				// The row gap applies only after a row with units, so the first row starts at 0
				// and empty rows take no depth.
				if (spaceLength > 0)
				{
					row.centerPos.z -= nextRowInterval;
				}

				var rowWidth = 0f;
				for (var unitNum = 0; unitNum < placeholderCount; unitNum++)
				{
					var placeholder = placeholders[unitNum];
					var unit = placeholder.unit;
					if (unit == null)
					{
						emptyPlaceholderCount++;
						continue;
					}

					var size = unit.CalcSize(EFormation.Line);

					// Gaps come only before units after the first, so leading empty slots add no
					// width. E.g. widths 10 and 20, interval 5, one empty slot of width 3 between:
					// centres 5 and 28, total 38, centred to -14 and 9.
					if (widthSpace > 0)
					{
						widthSpace += nextColumnInterval + emptyPlaceholderCount * emptyPlaceholderWidth;
					}

					emptyPlaceholderCount = 0;

					// rowWidth is the row's depth, the largest size.y among its units.
					if (rowWidth < size.y)
					{
						rowWidth = size.y;
					}

					placeholder.position.x = widthSpace + size.x / 2f;
					placeholder.position.y = row.centerPos.z;
					widthSpace += size.x;
				}

				widthSpace /= 2f;

				if (rowWidth > 0)
				{
					if (spaceLength > 0)
					{
						spaceLength += nextRowInterval;
					}

					spaceLength += rowWidth;
				}

				rowWidth /= 2;

				for (var unitNum = 0; unitNum < placeholderCount; unitNum++)
				{
					var placeholder = placeholders[unitNum];
					if (placeholder.unit == null) continue;
					placeholder.position.x -= widthSpace;
					placeholder.position.y -= rowWidth;
				}
			}

			// Half the total depth is added to every slot so the formation is centred front to
			// back; centerPos keeps its unshifted value.
			spaceLength /= 2;
			for (var rowNum = 0; rowNum < rowCount; rowNum++)
			{
				var placeholders = rows[rowNum].placeholders;
				for (var unitNum = placeholders.Length - 1; unitNum >= 0; --unitNum)
				{
					var placeholder = placeholders[unitNum];
					if (placeholder.unit == null) continue;
					placeholder.position.y += spaceLength;
				}
			}
		}

		private static void TransformPositions()
		{
			for (var rowNum = rows.Length - 1; rowNum >= 0; rowNum--)
			{
				var row = rows[rowNum];
				row.centerPos = localToWorldMatrix.MultiplyPoint3x4(row.centerPos);
				var placeholders = row.placeholders;
				for (var unitNum = placeholders.Length - 1; unitNum >= 0; unitNum--)
				{
					var placeholder = placeholders[unitNum];
					if (placeholder.unit == null) continue;
					placeholder.position = localToWorldMatrix.MultiplyPoint3x4(placeholder.position.ConvertPos())
						.ConvertPos();
				}
			}
		}
		
		/// <summary>
		/// A true NavMesh.Raycast means the ray from the origin (height zeroed) stopped early, so
		/// the slot moves to that hit. If the row centre is reachable from the origin, a second ray
		/// from the row centre replaces it with its own hit; if that ray is clear, the first hit
		/// stays.
		/// </summary>
		private static void CheckCollisions()
		{
			var center = localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
			center.y = 0;
			for (var rowNum = rows.Length - 1; rowNum >= 0; rowNum--)
			{
				var row = rows[rowNum];
				var placeholders = row.placeholders;
				for (var unitNum = placeholders.Length - 1; unitNum >= 0; unitNum--)
				{
					var placeholder = placeholders[unitNum];
					if (placeholder.unit == null) continue;
					NavMeshHit hit;
					var position = placeholder.position.ConvertPos();
					if (NavMesh.Raycast(center, position, out hit, area))
					{
						placeholder.position = hit.position.ConvertPos();
						NavMeshHit hit2;
						if (NavMesh.Raycast(center, row.centerPos, out hit2, area))
						{
							placeholder.position = hit.position.ConvertPos();
						}
						else
						{
							NavMeshHit hit3;
							if (NavMesh.Raycast(row.centerPos, position, out hit3, area))
							{
								placeholder.position = hit3.position.ConvertPos();
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Units are reported row by row, left to right; forward is not normalised, so it carries
		/// the matrix's scale.
		/// </summary>
		private static void Call(Action<IUnitDataProvider, Vector2, Vector2> functor)
		{
			var forward = localToWorldMatrix.MultiplyVector(Vector3.forward).ConvertPos();
			var rowCount = rows.Length;
			for (var rowNum = 0; rowNum < rowCount; rowNum++)
			{
				var placeholders = rows[rowNum].placeholders;
				var placeholderCount = placeholders.Length;
				for (var unitNum = 0; unitNum < placeholderCount; unitNum++)
				{
					var placeholder = placeholders[unitNum];
					var unit = placeholder.unit;
					if (unit == null) continue;
					functor(unit, placeholder.position, forward);
				}
			}
		}
	}
}
