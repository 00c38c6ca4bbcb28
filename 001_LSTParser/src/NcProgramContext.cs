/*
 * Interprets one NC program listing line by line and turns its moves into line, arc, punch and
 * subprogram-reference ops on an op-block builder. It tracks the tool position, unit scale,
 * absolute or incremental mode and a coordinate frame. A subprogram call goes through the
 * context's BuildSubprogram with this instance as caller, and the second constructor builds a
 * callee that inherits mode, scale and punch id. The callee's returned tuple is folded back into
 * the caller's position, mode and frame. NcCoordXfm is the immutable frame of origin plus rotation
 * in degrees: points are rotated and shifted, while vectors are only rotated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;


namespace LSTParser
{
	public class NcProgramContext
	{
		/// <summary>
		/// The block builder is created up front and marked as main when the context says the name
		/// is the main program. Call depth stays 0 here, so IsMainProgram is true.
		/// </summary>
		internal NcProgramContext(NcContext ncContext, 
									string programName, 
									IEnumerable<string> ncListing, 
									IOpTreeBuilder treeBuilder)
		{
			mProgramName = programName;
			mNcContext = ncContext;
			mNcItr = new TextLineItr(ncListing);
			mOpTreeBuilder = treeBuilder;
			mOpBlockBuilder = treeBuilder.CreateOpBlockBuilder(programName, ncContext.IsMainProgramName(programName));
		}

		/// <summary>
		/// Inherits dimension mode, unit scale and punch id from the caller and goes one level
		/// deeper. The modal NC word values ncX through ncZ start again at zero.
		/// </summary>
		internal NcProgramContext(NcProgramContext callingProgram, string programName, IEnumerable<string> ncListing)
				: this(callingProgram.mNcContext, programName, ncListing, callingProgram.mOpTreeBuilder)
		{
			mCallingProgram = callingProgram;
			mUseAbsoluteDimension = callingProgram.mUseAbsoluteDimension;
			mCallDepth = callingProgram.mCallDepth + 1;
			mUnitScale = callingProgram.mUnitScale;
			this.PunchId = callingProgram.PunchId;
		}
		
		/// <summary>
		/// Returns end X, end Y, the dimension mode at the end, the isFirstMove flag, and the
		/// frame. The frame is null when no TRANS, ATRANS, ROT or AROT was met.
		/// </summary>
		internal Tuple<double, double, bool, bool, NcCoordXfm> Execute()
		{
			// Depths 0 to 8 run, so at most nine nested program levels are allowed.
			if (mCallDepth > 8)
				throw new FileFormatException("Call depth limit exceeded");

			double	pX = 0.0, pY = 0.0;
			bool	hasExecutedMove = false;
			bool	beginsNewPart = false;
			bool	isLaserOn = false;
			bool	isPunchOn = false;
			bool	isNibbleOn = false;
			bool	transformResult = false;
			bool	isFirstMove = true;
			NcCoordXfm retCoordXfm = NcCoordXfm.Identity;

			// for mainprogram terminate translation
			if (IsMainProgram)
			{
				// The main program starts in a frame shifted by the negated configured zero point.
				// A zero point of (0,0) yields Identity.
				retCoordXfm = retCoordXfm.Translated(-mNcContext.GetNcConfig().ZeroPointX, -mNcContext.GetNcConfig().ZeroPointY, false);
			}

			// labels
			List<string>	lbls = new List<string>();

			// parse
			for (;;)
			{
				// A null line ends the listing.
				string	ncInput = mNcItr.GetNext();
				if (ncInput == null)
					break;

				// collect labels and nibble program name labels
				if (ncInput.Contains(sLblToken))
				{
					// Keeps the text after the token, with its outer parentheses trimmed, so
					// "TC_LABEL(A1)" gives "A1". The rest of that line is skipped. Labels pile up
					// until an entry marker clears them and are passed along with each subprogram
					// reference.
					lbls.Add(ncInput.Substring(ncInput.IndexOf(sLblToken) + sLblToken.Length).TrimStart('(').TrimEnd(')'));
					continue;
				}

				// Each line becomes a list of items, and the iterator can step back one item.
				UngetItr<NcItem>	ncItr = new UngetItr<NcItem>(NcItem.Parse(ncInput));
				for (;;)
				{
					NcItem	item = ncItr.GetNext();
					if (item == null)
						break;

					switch (item.Type)
					{
						case NcItem.Types.NcWord:
							// A leading N word is skipped, and the next item is examined.
							if (item.Chr == 'N')	// big nc-program-name label
								continue;

							// Presence bits are reset for each block, but the ncX and other values
							// keep their old contents, so an axis left out keeps its previous
							// value.
							mBits = Bits.None;
							// The word is pushed back so the inner loop reads it again. That loop
							// consumes the rest of the line and ignores any item that is not an NC
							// word.
							ncItr.Unget();
							for (;;)
							{
								item = ncItr.GetNext();
								if (item == null)
									break;

								if (item.Type == NcItem.Types.NcWord)
								{
									switch (item.Chr)
									{
										case 'X':
											// Scaling happens word by word, so order matters. "G70
											// X1" gives 25.4, while "X1 G70" gives 1 and only
											// later words are scaled.
											ncX = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasX;
											break;

										case 'Y':
											ncY = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasY;
											break;

										case 'I':
											ncI = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasI;
											break;

										case 'J':
											ncJ = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasJ;
											break;

										case 'N':
											break;

										case 'F':
											break;

										case 'G':
											int	iGC = item.Str.ToInt();
											switch (iGC)
											{
												case 0:		// eilgang
												case 1:		// gerade
												case 2:		// kreisbogen
												case 3:		// kreisbogen
													// Only G0 to G3 set the modal ncG, which later
													// decides whether a block is an arc.
													ncG = iGC;
													break;

												case 70:	// inch
													mUnitScale = 25.4;
													break;

												case 71:	// mm
													mUnitScale = 1.0;
													break;

												case 90:	// absolut
												case 91:	// inkrement
                                                    isFirstMove = !isFirstMove;
                                                    // Only the main program records its mode in
                                                    // IsMainPrgAbsolute.
                                                    mUseAbsoluteDimension = iGC == 90;
													if (IsMainProgram)
														IsMainPrgAbsolute = mUseAbsoluteDimension;
													break;

												case 823:	// bool Parameter
													mBits |= Bits.HasG823;
													break;

												case 822:	// bool Parameter
													// do nothing
													break;

												default:
													LogWarn("Unhandled G{0}", iGC);
													break;
											}
											break;

										case 'A':
											ncA = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasA;
											break;

										case 'B':
											ncB = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasB;
											break;
											
										case 'Z':
											ncZ = mUnitScale * item.Str.ToDouble();
											mBits |= Bits.HasZ;
											break;

										case 'M':
											// do nothing
											break;

										default:
											LogWarn("Unhandled {0}{1}", item.Chr, item.Str);
											break;
									}
								}
							}

							#region <memorize prev position>
							// The position before this block is the arc start used for the center
							// calculation.
							double	oldX = pX, oldY = pY;
							#endregion

							#region <tx / drill>
							bool	moved = (mBits & (Bits.HasX | Bits.HasY)) != 0;
							if (moved)
							{
								// Absolute mode uses both ncX and ncY even when only one was
								// given. Example: with the frame shifted by (10,0), "X2" and then
								// "Y5" lead to (12,5).
								if (mUseAbsoluteDimension)
								{
									double x = ncX, y = ncY;
									retCoordXfm.TransformPointXY(ref x, ref y);

									pX = x;
									pY = y;
								}
								else
								{
									// In incremental mode a missing axis counts as 0. The offset
									// is only rotated, so the frame's translation never moves a
									// relative step.
									double x = HasBit(Bits.HasX) ? ncX : 0;
									double y = HasBit(Bits.HasY) ? ncY : 0;
									retCoordXfm.TransformVectorXY(ref x, ref y);

									pX += x;
									pY += y;
								}
								hasExecutedMove = true;
							}

							#region <create ops-block>
							OpInfoBits	ib = OpInfoBits.None;
							if (HasBit(Bits.HasG823))
								ib |= OpInfoBits.G823;
							if (isLaserOn)
								ib |= OpInfoBits.LaserOn;

							// beginning outline without any punch or nibble
							if (IsMainProgram && beginsNewPart)
								ib |= OpInfoBits.BeginsPart;

							// Arc centers are relative to the previous position and rotated with
							// the frame. Example: a start of (0,0) with I5 gives a center of
							// (5,0).
							if ((ncG == 2 || ncG == 3) && (mBits & (Bits.HasI | Bits.HasJ)) != 0)
							{
								// translated relative values
								double	ni = HasBit(Bits.HasI) ? ncI : 0.0;
								double	nj = HasBit(Bits.HasJ) ? ncJ : 0.0;
								retCoordXfm.TransformVectorXY(ref ni, ref nj);

								// center
								double	cx = oldX + ni;
								double	cy = oldY + nj;

								// An arc without X or Y ends where it starts and is flagged as a
								// full circle.
								if ((mBits & (Bits.HasX | Bits.HasY)) == 0)
									ib |= OpInfoBits.Circle;

								if (ncG == 3)
									ib |= OpInfoBits.Ccw;

								// create arc
								if (isPunchOn || isNibbleOn)
									mOpBlockBuilder.AddPunchArcTo(mNcItr.LineNumber, pX, pY, cx, cy, PunchId, 0, 1, ib);
								else
									mOpBlockBuilder.AddArcTo(mNcItr.LineNumber, pX, pY, cx, cy, ib);
							}
							else if (moved)
							{
								// create line
								if (isPunchOn || isNibbleOn)
									mOpBlockBuilder.AddPunchLineTo(mNcItr.LineNumber, pX, pY, PunchId, 0, 1, ib);
								else
									mOpBlockBuilder.AddLineTo(mNcItr.LineNumber, pX, pY, ib);
							}

							// BeginsPart stays on each op after an entry marker until a block runs
							// with the laser on.
							if (isLaserOn)
								beginsNewPart = false;
							#endregion

							#endregion
							break;

						case NcItem.Types.Comment:
							#region <entry markers>
							// Entry markers appear inside comment text and start a new part,
							// dropping the collected labels.
							if (item.Str.Contains("ENTRY_LASER:") || item.Str.Contains("ENTRY_PUNCH:"))
							{
								beginsNewPart = true;
								lbls.Clear();

								if (IsMainProgram)
									mOpBlockBuilder.SetPartEntryLine(mNcItr.LineNumber);
							}
							#endregion
							break;

						case NcItem.Types.Literal:
							#region <custom various literals>
							#region <punch-mode>
							if (item.Str == "PUNCH_ON")
							{
								isPunchOn = true;
								mOpBlockBuilder.SetHeadActiveLine(mNcItr.LineNumber);
							}
							else if (item.Str == "PUNCH_OFF")
							{
								isPunchOn = false;
								mOpBlockBuilder.SetHeadInactiveLine(mNcItr.LineNumber);
							}
							#endregion

							#region <nibble-mode>
							else if (item.Str == "NIBBLE_ON")
							{
								isNibbleOn = true;
								mOpBlockBuilder.SetHeadActiveLine(mNcItr.LineNumber);
							}
							else if (item.Str == "NIBBLE_OFF")
							{
								isNibbleOn = false;
								mOpBlockBuilder.SetHeadInactiveLine(mNcItr.LineNumber);
							}
							#endregion

							#region <translation>
							else if (item.Str == "TRANS" || item.Str == "ATRANS")
							{
								// Marks the frame to be returned to the caller.
								transformResult = true;

								double	tx = 0.0, ty = 0.0;
								// Reads at most two following items and stops at a comment or at
								// the line end. Words other than X and Y still use up a slot, and
								// an axis not given stays 0.
								for (int n = 0; n < 2; n++)
								{
									NcItem	trafoItem = ncItr.GetNext();
									if (trafoItem == null || trafoItem.Type == NcItem.Types.Comment)
										break;

									if (trafoItem.Type == NcItem.Types.NcWord)
									{
										if (trafoItem.Chr == 'X')
											tx = mUnitScale * trafoItem.Str.ToDouble();
										else if (trafoItem.Chr == 'Y')
											ty = mUnitScale * trafoItem.Str.ToDouble();
									}
								}

								// ATRANS adds to the current origin. TRANS replaces the origin and
								// keeps the rotation, unless both values are near zero, in which
								// case the frame becomes Identity and the rotation is lost as
								// well.
								retCoordXfm = retCoordXfm.Translated(tx, ty, (item.Str == "ATRANS"));

								// adjust pos if translation was made
								hasExecutedMove = !retCoordXfm.HasTranslation;
							}
							#endregion

							#region <sub-prg>
							else
							{
								// A literal followed by nothing or only by a comment may be a
								// subprogram call. Otherwise the next item is pushed back and the
								// literal is ignored.
								NcItem	nextItem = ncItr.GetNext();
								if (nextItem == null || nextItem.Type == NcItem.Types.Comment)
								{
									if (mNcContext.IsSubProgramName(item.Str))
									{
										Tuple<double, double, bool, bool, NcCoordXfm> result = mNcContext.BuildSubprogram(this, item.Str);

										double	prgX = pX, prgY = pY;
										// With no move executed yet, the subprogram is placed at
										// the frame origin, meaning (0,0) transformed, and that
										// becomes the current position.
										if (!hasExecutedMove)
										{
											prgX = 0.0;
											prgY = 0.0;
											retCoordXfm.TransformPointXY(ref prgX, ref prgY);

											pX = prgX;
											pY = prgY;
										}

										mOpBlockBuilder.AddOpBlockRef(mNcItr.LineNumber, item.Str, prgX, prgY, retCoordXfm.FrameRotation, beginsNewPart, lbls);

										// In relative mode the subprogram's end offset is added to
										// the current position, so relative moves after the call
										// continue from where the subprogram stopped. The offset
										// is a displacement: it is rotated with the frame, not
										// shifted.
										if (!mUseAbsoluteDimension)
										{
											double	spanX = result.Item1;
											double	spanY = result.Item2;
											retCoordXfm.TransformVectorXY(ref spanX, ref spanY);

											pX += spanX;
											pY += spanY;
										}

										// After the call, the caller takes on the subprogram's
										// final dimension mode.
										mUseAbsoluteDimension = result.Item3;
										// A null frame means the subprogram made no transform. An
										// identity frame resets the caller's frame, and any other
										// frame is composed onto it.
										if (result.Item5 != null)
										{
											if (result.Item5.IsIdentity)
												retCoordXfm = NcCoordXfm.Identity;
											else
												retCoordXfm = retCoordXfm.Appended(result.Item5);
										}

										beginsNewPart = false;
									}
								}
								else
									ncItr.Unget();
							}
							#endregion
							#endregion
							break;

						case NcItem.Types.NcROT:
						case NcItem.Types.NcAROT:
							#region <rotation>
							transformResult = true;
							// ROT sets an absolute rotation, and a near-zero angle yields
							// Identity, dropping the translation too. AROT adds to the current
							// rotation. Angles are not unit-scaled.
							retCoordXfm = retCoordXfm.Rotated(item.Str.ToDouble(), (item.Type == NcItem.Types.NcAROT));
							#endregion
							break;

						case NcItem.Types.SubCall:
							#region <custom sub-calls>
							switch (item.Str)
							{
								#region <laser ON-OFF>
								case "TC_LASER_ON":
								case "TC_LASER_MACHINING_ON":
									isLaserOn = true;
									mOpBlockBuilder.SetHeadActiveLine(mNcItr.LineNumber);
									break;

								case "TC_LASER_OFF":
									isLaserOn = false;
									mOpBlockBuilder.SetHeadInactiveLine(mNcItr.LineNumber);
									break;
								#endregion

								case "TC_TOOL_LOAD":
									{
										// Takes the first parameter, or null when there is none.
										PunchId = item.Parameters.FirstOrDefault();
									}
									break;

								case "TC_SHEET_REPOSIT":
									string	rpName = item.Parameters.FirstOrDefault();
									double	rx, ry;
									// A named reposition shifts the frame additively by the
									// negated stored offsets. A name that is not found is only
									// logged.
									if (mNcContext.GetNcConfig().GetReposition(rpName, out rx, out ry))
									{
										retCoordXfm = retCoordXfm.Translated(-rx, -ry, true);
									}
									else
									{
										LogError("Missing reposition entry \"{0}\"", rpName);
									}
									break;
							}
							#endregion
							break;
					}
				}
			}

			// The builder is closed with the iterator's item count.
			mOpBlockBuilder.Completed(mNcItr.ItemCount);
			return Tuple.Create<double, double, bool, bool, NcCoordXfm>(pX, pY, mUseAbsoluteDimension, isFirstMove, (transformResult) ? retCoordXfm : null);
		}

		/// <summary>
		/// Copied to each called program, so a tool load inside a subprogram changes only that
		/// subprogram's context.
		/// </summary>
		public string PunchId
		{
			get;
			internal set;
		}
		
		private bool IsMainProgram
		{
			get
			{
				return mCallDepth == 0;
			}
		}

		internal bool IsMainPrgAbsolute
		{
			get;
			private set;
		} = true;

		internal bool UsesInch
		{
			get
			{
				// True once G70 has set the scale to 25.4.
				return mUnitScale > 1;
			}
		}

		/// <summary>
		/// Messages are written as "message - program(line)".
		/// </summary>
		void LogInfo(string msg)
		{
			mNcContext.Logger.Info("{0} - {1}({2})", msg, mProgramName, mNcItr.LineNumber);
		}
		void LogInfo(string msgFmt, params object[] args)
		{
			LogInfo(string.Format(CultureInfo.InvariantCulture, msgFmt, args));
		}

		void LogError(string msg)
		{
			mNcContext.Logger.Error("{0} - {1}({2})", msg, mProgramName, mNcItr.LineNumber);
		}
		void LogError(string msgFmt, params object[] args)
		{
			LogError(string.Format(CultureInfo.InvariantCulture, msgFmt, args));
		}

		void LogWarn(string msg)
		{
			mNcContext.Logger.Warn("{0} - {1}({2})", msg, mProgramName, mNcItr.LineNumber);
		}
		void LogWarn(string msgFmt, params object[] args)
		{
			LogWarn(string.Format(CultureInfo.InvariantCulture, msgFmt, args));
		}

		/// <summary>
		/// Records which words appeared in the current block.
		/// </summary>
		[Flags]
		private enum Bits : uint
		{
			None		= 0x00,

			HasA		= 0x01,
			HasB		= 0x02,
			HasI		= 0x04,
			HasJ		= 0x08,
			HasX		= 0x10,
			HasY		= 0x20,
			HasZ		= 0x40,

			HasG823		= 0x80
		}

		/// <summary>
		/// True only when every bit in the mask is set.
		/// </summary>
		bool HasBit(Bits bit)
		{
			return (mBits & bit) == bit;
		}

		bool mUseAbsoluteDimension = true;
		double mUnitScale = 1.0;

		/// <summary>
		/// Modal word values persist from block to block within this program.
		/// </summary>
		double ncX = 0.0, ncY = 0.0, ncI = 0.0, ncJ = 0.0;
		double ncA = 0.0, ncB = 0.0, ncG = 0.0, ncZ = 0.0;

		readonly IOpTreeBuilder mOpTreeBuilder;
		readonly IOpBlockBuilder mOpBlockBuilder;
		readonly NcProgramContext mCallingProgram;
		readonly NcContext mNcContext;
		readonly string mProgramName;
		readonly TextLineItr mNcItr;
		readonly int mCallDepth;

		Bits mBits;

		static readonly string sLblToken = "TC_LABEL";
	}



	#region class NcCoordXfm
	/// <summary>
	/// Maps local coordinates into the outer frame as origin + R(rotation)·p. Every operation
	/// returns a new instance.
	/// </summary>
	public sealed class NcCoordXfm
	{
		/// <summary>
		/// Values below this threshold count as zero.
		/// </summary>
		static readonly double	Epsilon = 1E-06;
		public static readonly NcCoordXfm	Identity = new NcCoordXfm(0, 0, 0);

		readonly double	mOriginX;
		readonly double	mOriginY;
		readonly double	mRotation;
		readonly bool	mHasRotation;
		readonly bool	mHasTranslation;
		readonly double	mSin;
		readonly double	mCos;
		readonly bool	mIsIdentity;


		public NcCoordXfm(double originX, double originY, double rotation)
		{
			mOriginX = originX;
			mOriginY = originY;
			mRotation = rotation;
			// Sine and cosine are only computed when there is a rotation. The frame is identity
			// only when both rotation and origin are near zero.
			mHasRotation = Math.Abs(rotation) > Epsilon;
			if (mHasRotation)
			{
				double	radianAngle = rotation * Math.PI / 180.0;
				mSin = Math.Sin(radianAngle);
				mCos = Math.Cos(radianAngle);
			}
			else if (Math.Abs(originX) < Epsilon && Math.Abs(originY) < Epsilon)
				mIsIdentity = true;

			mHasTranslation = Math.Abs(originX) > Epsilon || Math.Abs(originY) > Epsilon;
		}

		/// <summary>
		/// Composes o inside this frame: o's origin is rotated and shifted by this frame, and the
		/// rotations add up. Example: this frame at origin (10,0) with rotation 90 and o at origin
		/// (1,0) give origin (10,1) with rotation 90.
		/// </summary>
		public NcCoordXfm Appended(NcCoordXfm o)
		{
			if (mIsIdentity)
				return o;
			if (o.mIsIdentity)
				return this;

			double	spanX = o.mOriginX;
			double	spanY = o.mOriginY;
			TransformVectorXY(ref spanX, ref spanY);

			return new NcCoordXfm(mOriginX + spanX, mOriginY + spanY, mRotation + o.mRotation);
		}
		public double FrameRotation
		{
			get
			{
				return mRotation;
			}
		}

		public bool HasTranslation
		{
			get
			{
				return mHasTranslation;
			}
		}

		public bool IsIdentity
		{
			get
			{
				return mIsIdentity;
			}
		}

		/// <summary>
		/// Rotates the origin by the negated rotation and negates it. Example: origin (0,5) with
		/// rotation 90 inverts to origin (-5,0) with rotation -90.
		/// </summary>
		public NcCoordXfm Inverted()
		{
			if (mIsIdentity)
				return this;

			double	cx = mOriginX;
			double	cy = mOriginY;
			(new NcCoordXfm(0, 0, -mRotation)).TransformVectorXY(ref cx, ref cy);		// rot = -rot
			return new NcCoordXfm(-cx, -cy, -mRotation);
		}

		/// <summary>
		/// Applies o as the outer frame around this one.
		/// </summary>
		public NcCoordXfm Prepended(NcCoordXfm o)
		{
			return o.Appended(this);
		}

		public NcCoordXfm Rotated(double angle, bool isAdditive)
		{
			if (isAdditive)
				return new NcCoordXfm(mOriginX, mOriginY, mRotation + angle);
			else
				return (Math.Abs(angle) < Epsilon) ? Identity : new NcCoordXfm(mOriginX, mOriginY, angle);
		}

		/// <summary>
		/// Non-additive translation keeps the rotation unless both offsets are near zero, in which
		/// case it returns Identity.
		/// </summary>
		public NcCoordXfm Translated(double dx, double dy, bool isAdditive)
		{
			if (isAdditive)
				return new NcCoordXfm(mOriginX + dx, mOriginY + dy, mRotation);
			else
				return (Math.Abs(dx) < Epsilon && Math.Abs(dy) < Epsilon) ? Identity : new NcCoordXfm(dx, dy, mRotation);
		}

		/// <summary>
		/// Example: with origin (10,0) and rotation 90, the point (1,0) becomes (10,1).
		/// </summary>
		public void TransformPointXY(ref double positionX, ref double positionY)
		{
			if (mIsIdentity)
				return;

			if (mHasRotation)
			{
				double	nx = mOriginX + positionX * mCos - positionY * mSin;
				double	ny = mOriginY + positionX * mSin + positionY * mCos;
				positionX = nx;
				positionY = ny;
			}
			else
			{
				positionX = positionX + mOriginX;
				positionY = positionY + mOriginY;
			}
		}

		/// <summary>
		/// Displacements are rotated but never shifted, and are left unchanged when there is no
		/// rotation.
		/// </summary>
		public void TransformVectorXY(ref double spanX, ref double spanY)
		{
			if (mIsIdentity || !mHasRotation)
				return;

			double	nx = spanX * mCos - spanY * mSin;
			double	ny = spanX * mSin + spanY * mCos;
			spanX = nx;
			spanY = ny;
		}
	}
	#endregion
}
