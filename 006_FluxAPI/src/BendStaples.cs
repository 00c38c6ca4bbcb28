/*
 * Holds the value types and the calculator wrapper used for bend calculations. Workpiece and
 * ToolSet carry the inputs and, through Q, convert them into new inner objects on each read.
 * BendCalc forwards to an inner IBendCalc and copies its results into the BendStaples struct. Both
 * obsolete overloads repack their separate arguments into a Workpiece and a ToolSet, with TransA
 * and TractrixR set to 0, and then delegate to the current overload.
 */
using System;

namespace Flux.API
{
	public struct BendStaples
	{
		public float Force;
		public float Deduction;
		public float BendStroke;
		public float SpringbackD;
		public float ActualRadius;
		public bool Custom;
		public bool DINFormula;

		/// <summary>
		/// Copies every field, so the struct keeps no link to the inner value.
		/// </summary>
		internal BendStaples(global::Flux.BendStaples staples)
		{
			Force = staples.Force;
			Deduction = staples.Deduction;
			BendStroke = staples.BendStroke;
			SpringbackD = staples.SpringbackD;
			ActualRadius = staples.ActualRadius;
			Custom = staples.Custom;
			DINFormula = staples.DINFormula;
		}
	}

	public record Workpiece(Material Material, string MatlName, Guid PartGuid, double Thickness)
	{
		/// <summary>
		/// Reads Material.Q without a null check, so a null Material throws when Q is read.
		/// </summary>
		public global::Flux.Workpiece Q => new(Material.Q, MatlName, PartGuid, Thickness);
	}

	public record ToolSet(double BendLen, double BendAngle,
		double PunchR, double PunchA,
		double DieV, double DieR, double DieA,
		double TransA, double TractrixR)
	{
		public global::Flux.ToolSet Q => new(BendLen, BendAngle,
			PunchR, PunchA,
			DieV, DieR, DieA,
			TransA, TractrixR);
	}

	public class BendCalc
	{
		private readonly global::Flux.IBendCalc Q;
		internal BendCalc(global::Flux.IBendCalc q) => Q = q;

		public double GetBendRadiusFactor(double thickness, double interiorAngle)
		{
			return Q.GetBendRadiusFactor(thickness, interiorAngle);
		}

		[Obsolete("Use overload with parameter 'Material' instead of 'Part'")]
		public BendStaples GetBendStaples(Part part, double thickness, double bendLen, double bendAngle,
			double punchR, double punchA, double dieV, double dieR, double dieA, EBendKind kind)
		{
			// Material, material name and guid come from part.Info; only thickness comes from the
			// arguments.
			return GetBendStaples(new(part.Info.Matl, part.Info.MatlName, part.Info.Guid, thickness),
			new(bendLen, bendAngle,
				punchR, punchA, dieV, dieR, dieA,
				0, 0), kind);
		}

		[Obsolete("Use overload with parameters 'Workpiece' and 'ToolSet'")]
		public BendStaples GetBendStaples(Material material, string matlName, Guid partGuid, double thickness,
			double bendLen, double bendAngle,
			double punchR, double punchA, double dieV, double dieR, double dieA, EBendKind kind)
		{
			return GetBendStaples(new(material, matlName, partGuid, thickness),
			new(bendLen, bendAngle,
				punchR, punchA, dieV, dieR, dieA,
				0, 0), kind);
		}

		public BendStaples GetBendStaples(Workpiece workpiece, ToolSet toolSet, EBendKind kind)
		{
			return new BendStaples(Q.GetBendStaples(workpiece.Q, toolSet.Q, kind));
		}

		/// <summary>
		/// Both bounds are exactly what the inner calculator writes.
		/// </summary>
		public void GetDieVRange(double thickness, out int min, out int max)
		{
			Q.GetDieVRange(thickness, out min, out max);
		}
		public double SuggestDieWidth(double thickness, double radius, double interiorAngle)
		{
			return Q.SuggestDieWidth(thickness, radius, interiorAngle);
		}
		public double SuggestPunchRadius(double thickness)
		{
			return Q.SuggestPunchRadius(thickness);
		}
	}
}
