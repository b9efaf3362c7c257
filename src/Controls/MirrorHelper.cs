/*
 * Mirrors robot targets in a RAPID routine, a module or a whole program. The result is a mirrored
 * copy or a mirrored program under a new name. One of the two Init methods must be called first.
 * It picks either plain mirroring in the XZ plane of each target's frame (base frame method) or
 * mirroring through RobTarget.Mirror with a work object, a mirror frame and an axis (custom
 * method). The public Mirror methods reset the caches, save a backup and mirror robtarget
 * declarations and then the move statements of each routine. Data declared outside the mirrored
 * scope is copied under a new "_m" name. On failure the backup or the copied routine is used to
 * undo the change.
 */
using System;
using System.Text;
using System.Collections;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Resources;



namespace DRAVEVIO.Robotics.Tps.Controls
{
	#region class MirrorHelper
	//********************************************************************
	//	**		**	**			**
	//																	***
	//						HELP CLASS
	//	**		**	**			**

	internal class MirrorHelper
	{
		#region Declarations
		//Declaration
		Task		_task;
		RapidDataBrowser						_rdBrowser;
		/// <summary>
		/// Static cache keyed by instruction symbol URL (parameter infos) and by that URL plus
		/// "/PARAMS" (parameter properties). It is shared by every MirrorHelper instance and is
		/// never cleared.
		/// </summary>
		static Hashtable						_moveInstructions = new Hashtable();
		/// <summary>
		/// Work object values already read during the current run, keyed by the name used in the
		/// statement. Init clears it.
		/// </summary>
		private Hashtable						_wObjDefs;
		/// <summary>
		/// _wobj0 is used for statements with no WObj argument, and _wObj for statements naming the
		/// reference work object.
		/// </summary>
		WobjData				_wObj,_mirrorFrame,_wobj0;
		RobTarget.MirrorAxis	_mirrorAxis;
		/// <summary>
		/// True after InitForBaseFrame and false after InitForCustom. It selects the mirroring
		/// algorithm and whether tool and work object data get renamed copies.
		/// </summary>
		bool					_baseFrameMethod;
		Pose					_baseFrame;
		
		/// <summary>
		/// HOME environment value with a trailing '/', set once in the constructor. Backups of
		/// modules and programs are written here.
		/// </summary>
		string					_tmpPath;
		/// <summary>
		/// Name of the reference work object chosen in InitForCustom. InitForBaseFrame sets it to
		/// empty.
		/// </summary>
		string					_wbjRef_Name;
		TpsResourceManager		_tpsRM;
		/// <summary>
		/// Results of ProcessRefData keyed by data URL, so each referenced symbol is mirrored and
		/// renamed only once per run. Init clears it.
		/// </summary>
		private Hashtable		_refDefs;
		#endregion

		#region Protected functions

		#region Error
		/// <summary>
		/// Raised with the message text passed as the sender argument and empty event args.
		/// </summary>
		public System.EventHandler Error;

		private void OnError(string text)
		{
			if(Error != null)
				Error(text,System.EventArgs.Empty);
		}
		#endregion

		#endregion

		#region Constructor
		public MirrorHelper(Task task, RapidDataBrowser rdBrowser)
		{
			_task = task;
			_rdBrowser = rdBrowser;
			_wObjDefs = new Hashtable();
			_refDefs = new System.Collections.Hashtable();

			using(Controller ctrl = new Controller())
			{
				ctrl.GetEnvVariable("HOME",ref _tmpPath);
			}
			_tmpPath = String.Concat(_tmpPath,'/');

			_tpsRM = new TpsResourceManager();
		}
		#endregion

		#region Calculations functions

		/// <summary>
		/// Negating Y and the Q2 and Q4 quaternion parts mirrors the pose in the XZ plane. For
		/// example, translation (100, 50, 20) becomes (100, -50, 20).
		/// </summary>
		private void MirrorPose(ref Pose pose)
		{
			pose.Trans.Y = -pose.Trans.Y;
			pose.Rot.Q2 = -pose.Rot.Q2;
			pose.Rot.Q4 = -pose.Rot.Q4;
		}

		/// <summary>
		/// Mirrors a robtarget
		/// </summary>
		/// <param name="value">robtarget to mirror</param>
		/// <param name="wObj">wobjdata</param>
		/// <param name="mirrorFrame">mirror frame data</param>
		private bool MirrorRobTarget(RobTarget value, WobjData wObj, WobjData mirrorFrame, out RobTarget newValue)
		{
			// In the base frame method only the pose and the configuration change, so wObj and
			// mirrorFrame are not used. In the custom method RobTarget.Mirror does the whole
			// transform. A RobTarget that fails conversion is passed to the exception helpers, and
			// the method then returns false with an empty target.
			try
			{
				if(_baseFrameMethod)
				{
					Pose pose = new Pose();
					pose.Trans = value.Trans;
					pose.Rot = value.Rot;
					MirrorPose(ref pose);
					value.Trans = pose.Trans;
					value.Rot = pose.Rot;
					MirrorConfdata(ref value);
					newValue = value;
				}
				else
				{
					newValue = value.Mirror(wObj,mirrorFrame,_baseFrame,_mirrorAxis);
				}
				return true;
			}
			catch(RapidDataFormatException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorRobTarget",ex,string.Format("Value {0} is not a robtarget definition.",value));
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this,"MirrorRobTarget",e,string.Format("Value {0} is not a robtarget definition.",value));
			}
			newValue = new RobTarget();
			return false;
		}

		/// <summary>
		/// Mirrors the initial values of the robtarget declarations found in the given module or
		/// routine context. Persistent data is skipped, as is any symbol whose value position has a
		/// zero row or column.
		/// </summary>
		private void MirrorDataDecl(Module module, string contextUrl, WobjData wObj, WobjData mirrorFrame)
		{
			try
			{
				string value;
				RobTarget data = new RobTarget();
				RobTarget newData;

				RapidDataInfoCollection rdCol = _rdBrowser.GetRapidData(contextUrl, "robtarget", false,true,SymbolSearchMethod.OrderByLocal);
				if(rdCol != null)
				{
					foreach (RapidDataInfo di in rdCol)
					{
						TextPos dclrPos;
						TextPos valuePos;
						module.GetSymbolDeclaration(di.Url, out dclrPos, out valuePos);
						// A zero in any value position coordinate is treated as "no value text to
						// edit", so the declaration is skipped rather than read.
						if(di.SymbolType == SymbolType.Persistent || valuePos.EndRow == 0 || valuePos.EndColumn == 0 || valuePos.StartRow == 0 || valuePos.StartColumn == 0)
							continue;
						if (di.IsArray)
						{
							// Array elements are read and written one index at a time through
							// RapidArrayData instead of being edited as module text.
							RapidArrayData array = new RapidArrayData(di);
							using(array)
							{
								foreach(int[] index in array.ItemsIndex)
								{
									value = array.Read(RapidData.ValueType.Actual, index);
									data.FillFromString(value);
									MirrorRobTarget(data, wObj, mirrorFrame, out newData);
									array.Write(newData.ToString(),RapidData.ValueType.Actual,index);
								}
							}
						}
						else
						{
							// A scalar value is rewritten in place in the module text at its value
							// position.
							value = module.GetText(valuePos);
							data.FillFromString(value);
							MirrorRobTarget(data, wObj, mirrorFrame, out newData);
							module.SetText(valuePos, newData.ToString(), ReplaceMode.Replace, QueryMode.OnlyHeader);
						}
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorRoutineDataDecl", ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"MirrorRoutineDataDecl", exp);
			}
		}

		/// <summary>
		/// Each of cf1, cf4 and cf6 maps to -cf-1. So 0 becomes -1, -1 becomes 0 and 1 becomes -2,
		/// which swaps non-negative and negative quadrants.
		/// </summary>
		private void MirrorConfdata(ref RobTarget value)
		{
			value.Robconf.Cf1 = -value.Robconf.Cf1 -1;
			value.Robconf.Cf4 = -value.Robconf.Cf4 -1;
			value.Robconf.Cf6 = -value.Robconf.Cf6 -1;
		}

		/// <summary>
		/// Chooses how ProcessRefData parses and mirrors the referenced value. Wobj mirrors both
		/// frames, Tool mirrors the tool frame, and Robtarget goes through MirrorRobTarget.
		/// </summary>
		private enum RefDataType
		{
			Wobj,
			Tool,
			Robtarget
		}
		/// <summary>
		/// Methos that mirrors the refered data
		/// </summary>
		/// <param name="wObjValue">
		/// Only applied if module is not in context</param>
		/// <param name="nameData">Name of the refered data</param>
		/// <param name="inModuleContext">bool to indicate if the statement is in moudule context</param>
		private bool ProcessRefData(ModuleInfo mInfo, RoutineInfo rInfo, WobjData wObjValue, WobjData mirrorFrameValue, string nameData, bool inModuleContext, out RefDataEx newRefData, RefDataType type)
		{
			// Lookup first: a single hit from the plain name search is taken directly. Otherwise
			// local symbols starting with the name are fetched and filtered to exact name matches.
			newRefData = new RefDataEx();
			try
			{
				RapidDataInfoCollection dInfos = _rdBrowser.GetRapidDataByRegularExpresion(rInfo.Url,nameData,false,true,SymbolSearchMethod.OrderByLocal);
				RapidDataInfo dInfo = new RapidDataInfo();
				string toFind;
				if(dInfos.Count == 1)
				{
					dInfo = dInfos[0];
				}
				else
				{
					toFind = "^"+nameData+".*";
					dInfos = _rdBrowser.GetRapidDataByRegularExpresion(rInfo.Url,toFind,false,true,SymbolSearchMethod.OnlyLocal);
					RapidDataInfoCollection dInfosRefined = new RapidDataInfoCollection();
					foreach(RapidDataInfo dataInfo in dInfos)
					{
						if(dataInfo.Name == nameData)
							dInfosRefined.Add(dataInfo);
					}

					// Zero matches reports an error and returns false. With several matches,
					// exactly one declared under this routine's URL must exist. The loop resets
					// found on the second such match, so two or more gives the ambiguity error.
					switch(dInfosRefined.Count)
					{
						case 0:
							OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_DATA_UNDEF"),nameData));
							return false;
						case 1:
							dInfo = dInfosRefined[0];
							break;
						default:
							bool found = false;
							foreach(RapidDataInfo dataInfo in dInfosRefined)
							{
								if(dataInfo.CompleteUrl.StartsWith(rInfo.Url))
								{
									if(found)
									{
										found = false;
										break;
									}
									else
									{					
										dInfo = dataInfo;
										found = true;
									}
								}
							}
							if(!found)
							{
								OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_DATA_AMB"),nameData,rInfo.Name));
								return false;
							}
							break;
					}
				}

				// A cached entry is returned as stored, with AlreadyDefined true, so callers reuse
				// the new name without creating the symbol again.
				if(_refDefs.ContainsKey(dInfo.Url))
				{
					newRefData = (RefDataEx)_refDefs[dInfo.Url];
				}
				else
				{
					RefDataEx dataEx = new RefDataEx();
					IRapidData refData = null;
					using(RapidData data = new RapidData(dInfo))
					{
						string value = data.Read(RapidData.ValueType.Actual);
						switch(type)
						{
							case RefDataType.Wobj:
								WobjData wObj = new WobjData();
								wObj.FillFromString(value);
								MirrorPose(ref wObj.Oframe);
								MirrorPose(ref wObj.Uframe);
								refData = wObj;
								break;
							case RefDataType.Tool:
								ToolData tool = new ToolData();
								tool.FillFromString(value);
								MirrorPose(ref tool.Tframe);
								refData = tool;
								break;
							case RefDataType.Robtarget:
								RobTarget robTarget = new RobTarget();
								robTarget.FillFromString(value);
								RobTarget newRobTarget;
								MirrorRobTarget(robTarget, wObjValue, mirrorFrameValue, out newRobTarget);
								refData = newRobTarget;
								break;
						}
						dataEx.Local = data.Local;
						dataEx.Shared = data.Shared;
						dataEx.SymbolType = data.SymbolType;
					}
					dataEx.DataInfo = dInfo;
					dataEx.NewValue = refData;
					// Data declared inside the routine, or non-local data of this module when a
					// whole module is mirrored, keeps its name. Callers do nothing for it because
					// NewName equals the old name. Anything else gets a new name, so the mirrored
					// value goes to a new symbol and the original is not written.
					if(dInfo.CompleteUrl.StartsWith(rInfo.Url) || (inModuleContext && dInfo.CompleteUrl.StartsWith(mInfo.Url) && !dInfo.IsLocal))
					{
						dataEx.NewValue = refData;
						dataEx.NewName = nameData;
					}
					else
					{
						bool ok = false;
						int conta = 0;
						// Names are tried in order against the names in the last search result.
						// For "p10" the candidates are "p10_m", then "p10_m0", then "p10_m1", and
						// so on.
						string newName = nameData+"_m";
						while(!ok)
						{
							bool exist = false;
							foreach(RapidDataInfo dataInfo in dInfos)
							{
								if(dataInfo.Name == newName)
								{
									exist = true;
									break;
								}
							}
							if(exist)
							{
								newName = nameData+"_m"+conta.ToString();
								conta++;
							}
							else
							{
								ok = true;
							}
						}
						dataEx.NewName = newName;
					}
					// The caller gets AlreadyDefined false the first time, so it creates the new
					// symbol. The cached original is marked true for every later reference.
					newRefData = dataEx.Copy();
					newRefData.AlreadyDefined = false;
					dataEx.AlreadyDefined = true;
					_refDefs.Add(dInfo.Url,dataEx);
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"ProcessRefData", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ProcessRefData", ex);
			}
			return true;
		}

		private void Init()
		{
			_wObjDefs.Clear();
			_refDefs.Clear();
		}
		#endregion

		#region Routine mirror
		/// <summary>
		/// Mirrors every robtarget argument in the routine's statements. In the base frame method
		/// it also renames the work objects and tools those statements use. New symbols are
		/// collected in refDataToSet and written only after all text edits. Returns false after
		/// reporting an undefined, ambiguous or unreadable work object.
		/// </summary>
		private bool MirrorStatements_Routine(Module module, Routine routine, bool inModuleContext, WobjData wObj, WobjData mirrorFrame)
		{
			TextPos lastMove = null;
			TextPos range=routine.TextPos;
			// ModPossible gives the modifiable argument positions in the routine. Only those whose
			// parameter type is robtarget are kept in targetFilter.
			TargetCollection targets=module.ModPossible(range);
			TargetCollection targetFilter = new TargetCollection();
			ModuleInfo mInfo = module.Info;
			RoutineInfo rInfo = routine.RoutineInfo;
			ArrayList refDataToSet = new ArrayList();
			bool newTargetinName = true;
			TextPos lastStatementPos = new TextPos();
			int lastWobjRow = 0;
			int lastToolRow = 0;
			string wobjName=string.Empty;
			try
			{
				foreach(TargetInfo tInfo in targets)
				{
					ObjectInfo ObI = module.GetObject(tInfo.TextRange, ObjectDestination.ParamValue);
					if (ObI.DataType == "robtarget")
					{
						targetFilter.Add(tInfo);
					}
				}
			
				foreach(TargetInfo tInfo in targetFilter)
				{
					range = tInfo.TextRange;
					// An earlier replacement on the same row can change its length and shift
					// columns. So the target is found again by searching forward from just after
					// the previous target's start.
					if(lastStatementPos.StartRow == tInfo.TextRange.StartRow)
					{
						string toFind;
						if(tInfo.Name == "*")
							toFind = "[[";
						else
							toFind = tInfo.Name;
						TextPos posAuxStart = module.SearchText(new TextPos(mInfo,lastStatementPos.StartRow,lastStatementPos.StartColumn+1,-1,-1),toFind);
						if(tInfo.Name == "*")
						{
							TextPos posAuxEnd = module.SearchText(new TextPos(mInfo,posAuxStart.StartRow,posAuxStart.StartColumn,-1,-1),"]]");
							// An inline target "*" spans from "[[" through the second bracket of
							// "]]". If "]]" starts at column 40, the range ends at 41.
							tInfo.TextRange.Init(posAuxStart.StartRow,posAuxStart.StartColumn,posAuxEnd.StartRow,posAuxEnd.StartColumn+1);
						}
						else
						{
							// A named target covers its name only. "p10" found at column 12 gives
							// columns 12 to 14.
							tInfo.TextRange.Init(posAuxStart.StartRow,posAuxStart.StartColumn,posAuxStart.StartRow,posAuxStart.StartColumn+tInfo.Name.Length-1);
						}
					}
					if(lastMove == null)
					{
						newTargetinName = true;
					}
					else
					{
						// Work object and tool renaming runs only when this range differs from the
						// previous target's range.
						newTargetinName = (range.StartRow != lastMove.StartRow || range.EndRow != lastMove.EndRow || range.StartColumn != lastMove.StartColumn || range.EndColumn != lastMove.EndColumn);
					}
					lastMove = range;
					ObjectInfo faNameInfo = module.GetObject(range,ObjectDestination.WobjName);

					WobjData wObjValue;
					// For this object type the work object passed in is used, and no names are
					// read from the statement.
					if (faNameInfo.Type == ObjectType.ConstantTooldata)
					{
						wObjValue = wObj;
					}
					else
					{
						string wObjName;
						TextPos wobjPos;
						string toolName;
						TextPos toolPos;
						// Tool names are only needed in the base frame method. Otherwise only the
						// WObj argument is looked up.
						GetWobjToolFromStatement(module,faNameInfo,!_baseFrameMethod,out wObjName, out wobjPos, out toolName, out toolPos);
						// No WObj argument was found, so the values read from wobj0 are used.
						if(wObjName == string.Empty)
						{
							wObjValue = _wobj0;
						}
						else if(wObjName != _wbjRef_Name)
						{
							if(_wObjDefs.ContainsKey(wObjName))
							{
								wObjValue = (WobjData)_wObjDefs[wObjName];
							}
							else
							{
								RapidDataInfo dInfo = new RapidDataInfo();
								wObjValue = new WobjData();
								RapidDataInfoCollection wobjCandidates;
								// On a row already handled, the work object text may already carry
								// a new "_m" name. The name stored from the first lookup on that
								// row is searched instead.
								if(lastWobjRow != tInfo.TextRange.StartRow)
								{
									wobjCandidates = _rdBrowser.GetRapidDataByRegularExpresion(rInfo.Url,wObjName,false,true,SymbolSearchMethod.OnlyLocal);
									wobjName = wObjName;
								}
								else
								{
									wObjName = wobjName;
									wobjCandidates = _rdBrowser.GetRapidDataByRegularExpresion(rInfo.Url,wObjName,false,true,SymbolSearchMethod.OnlyLocal);
								}

								// Same rules as ProcessRefData, except that the single candidate
								// must belong to this routine (RoutineUrl equal to the routine
								// URL).
								switch(wobjCandidates.Count)
								{
									case 0:
										OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_DATA_UNDEF"),wObjName));
										return false;
									case 1:
										dInfo = wobjCandidates[0];
										break;
									default:
										bool found = false;
										foreach(RapidDataInfo dataInfo in wobjCandidates)
										{
											if(dataInfo.RoutineUrl == rInfo.Url)
											{
												if(found)
												{
													found = false;
													break;
												}
												else
												{					
													dInfo = dataInfo;
													found = true;
												}
											}
										}
										if(!found)
										{
											OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_DATA_AMB"),wObjName,rInfo.Name));
											return false;
										}
										break;
								}

								string value = _rdBrowser.ReadCurrentValue(dInfo);
								try
								{
									wObjValue.FillFromString(value);
								}
								catch (RapidDataFormatException)
								{
									OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_WOBJ_READ"),wObjName));
									return false;
								}
								if(!_wObjDefs.Contains(wObjName))
								{
									_wObjDefs.Add(wObjName, wObjValue);
								}
							}
						}
						else
						{
							wObjValue = wObj;
						}

						// The base frame method gives each referenced work object and tool a
						// mirrored copy unless it is wobj0 or tool0. The argument text is replaced
						// with the copy's name.
						if(newTargetinName && _baseFrameMethod)
						{
							// we must change the nameData of the wobj and the tool
							if(wObjName != string.Empty && wObjName != "wobj0")
							{
								if(lastWobjRow != wobjPos.EndRow)
								{
									RefDataEx refData;
									ProcessRefData(mInfo,rInfo, wObjValue, mirrorFrame, wObjName,inModuleContext,out refData, RefDataType.Wobj);
									if(refData.NewName != wObjName)
									{
										if(!refData.AlreadyDefined)
										{
											RapidDataEx dataExtended = RapidDataEx.CreateFromRefDataEx("wobjdata",mInfo.Url,refData);
											refDataToSet.Add(dataExtended);
										}
										module.SetText(wobjPos, refData.NewName, ReplaceMode.Replace, QueryMode.OnlyHeader);
									}								
								}
								lastWobjRow = tInfo.TextRange.EndRow;
							}
							if(toolName != "tool0")
							{
								if(lastToolRow != toolPos.EndRow)
								{
									RefDataEx refData;
									ProcessRefData(mInfo,rInfo, wObjValue, mirrorFrame, toolName,inModuleContext,out refData, RefDataType.Tool);
									if(refData.NewName != toolName)
									{
										if(!refData.AlreadyDefined)
										{
											RapidDataEx dataExtended = RapidDataEx.CreateFromRefDataEx("tooldata",mInfo.Url,refData);
											refDataToSet.Add(dataExtended);
										}
										module.SetText(toolPos, refData.NewName, ReplaceMode.Replace, QueryMode.OnlyHeader);
									}
								}
								lastToolRow = toolPos.EndRow;
							}
						}
					}

					// Inline targets are mirrored directly in the statement text. Named targets go
					// through ProcessRefData and may be replaced by a renamed copy.
					if(tInfo.Name == "*")
					{
						string value = module.GetText(range);
						RobTarget data = new RobTarget();
						data.FillFromString(value);
						RobTarget newData;
						MirrorRobTarget(data, wObjValue, mirrorFrame, out newData);

						module.SetText(range, newData.ToString(), ReplaceMode.Replace, QueryMode.OnlyHeader);
					}
					else
					{
						RefDataEx refData;
						ProcessRefData(mInfo, rInfo, wObjValue, mirrorFrame, tInfo.Name,inModuleContext,out refData, RefDataType.Robtarget);
						if(refData.NewName != tInfo.Name)
						{
							if(!refData.AlreadyDefined)
							{
								RapidDataEx dataExtended = RapidDataEx.CreateFromRefDataEx("robtarget",mInfo.Url,refData);
								refDataToSet.Add(dataExtended);
							}
							module.SetText(range, refData.NewName, ReplaceMode.Replace, QueryMode.OnlyHeader);
						}
					}

					lastStatementPos = tInfo.TextRange;
				}
				// New symbols are created only after all statements are edited, each written with
				// its mirrored value.
				for(int j=0;j<refDataToSet.Count;j++)
				{
					RapidDataEx rData  = (RapidDataEx)refDataToSet[j];
					try
					{
						rData.Data.Write(rData.NewValue.ToString(),RapidData.ValueType.Actual);
					}
					catch(GeneralException ex)
					{
						// On BUSY_DATA or NO_ACC_TO_VAR the write is retried through Write(true).
						// If that also fails, every symbol created before this one is deleted
						// before the exception is rethrown.
						switch((ReturnCodeRobAPI)ex.HResult)
						{
							case ReturnCodeRobAPI.BUSY_DATA:
							case ReturnCodeRobAPI.NO_ACC_TO_VAR:
								try
								{
									rData.Data.Write(true);
								}
								catch(Exception e)
								{
									for(int i=0;i<j;i++)
										try
									{
										((RapidDataEx)refDataToSet[i]).Data.Delete(true);
									}
									catch(Exception innerEx)
									{
										ExceptionHelp.HandleException(this,"MirrorStatements_Routine",innerEx,"Deleting new data");
									}

									// We rethrow the exception
									ExceptionHelp.ReThrowException(this,"MirrorStatements_Routine",e);
								}
								continue;
							default:
								ExceptionHelp.ReThrowException(this,"MirrorStatements_Routine",ex,"Writing data with Force");
								break;
						}
						ExceptionHelp.ReThrowException(this,"d",ex,"Writing data with Try");
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorStatements_Routine", ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"MirrorStatements_Routine", exp);
			}
			finally
			{
				// Every RapidData built for new symbols is disposed whether the writes succeeded
				// or not.
				foreach(RapidDataEx data in refDataToSet)
					data.Data.Dispose();
			}
			return true;
		}
		
		/// <summary>
		/// Copies the routine text starting at column 1, with the first occurrence of its name
		/// replaced. A line break is put in front and the copy is inserted after the original. For
		/// routine "Path1" and new name "Path1_m", "PROC Path1()…" becomes "\r\nPROC Path1_m()…".
		/// </summary>
		private void CopyRoutine(Module module, Routine routine, string newRoutineName)
		{
			try
			{
				TextPos txtPos = routine.TextPos;
				txtPos.StartColumn=1;
				string oldRoutine = module.GetText(txtPos);
				int firstIsName=oldRoutine.IndexOf(routine.Name);
				StringBuilder newRoutine=new StringBuilder("\r\n");
				newRoutine.Append(oldRoutine.Substring(0,firstIsName));
				newRoutine.Append(newRoutineName);						//Attaches the new name
				newRoutine.Append(oldRoutine.Substring(firstIsName+routine.Name.Length));
				module.SetText(txtPos,newRoutine.ToString(), ReplaceMode.InsertAfter, QueryMode.OnlyHeader);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"CopyRoutine", ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"CopyRoutine", exp);
			}
		}
		#endregion

		#region Module mirror
				
		/// <summary>
		/// Replaces the module name on the header's first row. For header "MODULE Main", IndexOf
		/// returns 7, so the name spans columns 8 to 11 (1-based) and is replaced by newModuleName.
		/// </summary>
		private void RenameModule(Module module, string newModuleName)
		{
			ModuleInfo tmpMInfo = ModuleInfo.CreateFromUrl(module.Info.Url);
			try
			{
				SymbolInfo sInfo = new SymbolInfo(tmpMInfo.Name,tmpMInfo.Url,SymbolType.ImplicitHeader);
				TextPos headerPos;
				TextPos namePos;
				module.GetSymbolDeclaration(sInfo.SymbolUrl,out headerPos,out namePos);
				// An end column of -1 extends the range to the end of the header's first row.
				headerPos.EndRow = headerPos.StartRow;
				headerPos.EndColumn = -1;
				string header = string.Empty;
				header = module.GetText(headerPos);

				// We don't search for occurences of name with '#' this is simply to avoid 'Implicit' modules
				string oldname;
				int hashPos = tmpMInfo.Name.IndexOf('#');
				if(hashPos != -1)
					oldname = tmpMInfo.Name.Substring(0,hashPos);
				else
					oldname = tmpMInfo.Name;

				namePos.StartRow = headerPos.StartRow;
				namePos.EndRow = headerPos.EndRow;
				namePos.StartColumn = header.IndexOf(oldname)+1;
				namePos.EndColumn = namePos.StartColumn+oldname.Length-1;
				module.SetText(namePos,newModuleName,ReplaceMode.Replace,QueryMode.OnlyHeader);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"RenameModule", ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"RenameModule", exp);
			}
		}

		/// <summary>
		/// Module-level robtarget declarations come first, then each routine's declarations and
		/// statements, with inModuleContext true so non-local module data keeps its name. A routine
		/// whose statements fail throws, which stops the module.
		/// </summary>
		private void MirrorModule(Module module, WobjData wObj, WobjData mirrorFrame)
		{
			try
			{
				//Mirroring all data declarations and statements
				
				MirrorDataDecl(module,module.Info.Url, wObj, mirrorFrame);

				foreach (RoutineInfo rInfo in module.Routines)
				{
					using(Routine rout = new Routine(rInfo, module))
					{
						MirrorDataDecl(module, rInfo.Url, wObj, mirrorFrame);
						if(!MirrorStatements_Routine(module, rout,true, wObj, mirrorFrame))
							throw new Exception(string.Format("Routine {0} could not be mirrored.", rInfo.Name));
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorModule",ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"MirrorModule",exp);
			}
		}
		#endregion

		#region Methods
		
		/// <summary>
		/// Sets the base frame method. _wObj, _mirrorFrame and _wobj0 are all assigned from one new
		/// empty WobjData, and there is no reference work object name.
		/// </summary>
		public bool InitForBaseFrame(Pose baseFrame)
		{
			_baseFrame = baseFrame;
			_baseFrameMethod = true;
			_wObj = _mirrorFrame = _wobj0 = new WobjData();
			_wbjRef_Name = string.Empty;

			return true;
		}
		/// <summary>
		/// Sets the custom method and reads the current values of wobj0, the chosen work object and
		/// the mirror frame. refDataInfo holds the name being read, so a format error reports which
		/// one failed and returns false.
		/// </summary>
		public bool InitForCustom(Pose baseFrame, RapidDataInfo wObjInfo, RapidDataInfo mirrorFrameInfo, RobTarget.MirrorAxis mirrorAxis)
		{
			string refDataInfo = "wobj0";
			try
			{
				_baseFrame = baseFrame;
				_baseFrameMethod = false;
				_mirrorAxis = mirrorAxis;
				// check if same a wobj0
				_wbjRef_Name = wObjInfo.Name;

				//Reading wobj0
				refDataInfo = "wobj0";
				RapidDataInfo wobj0 = _rdBrowser.GetRapidData(refDataInfo);
				string value = _rdBrowser.ReadCurrentValue(wobj0);
				_wobj0.FillFromString(value);

				if(_baseFrameMethod)
				{
					_wObj = _mirrorFrame = new WobjData();
				}
				else
				{
					// Reading frames check if the same is reference
					refDataInfo = wObjInfo.Name;
					value = _rdBrowser.ReadCurrentValue(wObjInfo);
					_wObj.FillFromString(value);

					refDataInfo = mirrorFrameInfo.Name;
					value = _rdBrowser.ReadCurrentValue(mirrorFrameInfo);
					_mirrorFrame.FillFromString(value);
				}
			}			
			catch (RapidDataFormatException)
			{
				OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_WOBJ_READ"),refDataInfo));
				return false;
			}


			return true;
		}
		/// <summary>
		/// Copies the routine under newName and mirrors the copy only, with inModuleContext false.
		/// So data outside the copy is renamed instead of changed.
		/// </summary>
		public void MirrorRoutine(Module module, Routine routine, string newName)
		{
			try
			{
				Init();
				CopyRoutine(module,routine,newName);
				using(Routine newRoutine = new Routine(RoutineInfo.CreateFromUrl(module.Info.Url+"/"+newName), module))
				{
					bool finishedProperly = false;
					try
					{
						MirrorDataDecl(module, newRoutine.RoutineInfo.Url, _wObj, _mirrorFrame);
						if(!MirrorStatements_Routine(module, newRoutine, false, _wObj, _mirrorFrame))
							return;
						finishedProperly = true;
					}
					finally
					{
						// Covers both a false return and an exception. The text at the copy's
						// declaration position is replaced by an empty string, so a half-mirrored
						// copy does not remain.
						if(!finishedProperly)
						{
							TextPos headerPos;
							TextPos namePos;
							module.GetSymbolDeclaration(newRoutine.RoutineInfo.SymbolUrl,out headerPos,out namePos);
							module.SetText(headerPos,string.Empty,ReplaceMode.Replace,QueryMode.OnlyHeader);
						}
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorRoutine",ex);
				OnError(_tpsRM.GetString("VIEWRCO_TXT_MIR_ERROR"));
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"MirrorRoutine",exp);
			}
		}
		
		override public string ToString()
		{
			return "Mirror";
		}

		/// <summary>
		/// Saves a backup of the module file, mirrors the module in place and renames it. If either
		/// step fails, the module is deleted and reloaded from the backup.
		/// </summary>
		public void MirrorModule(Module module, string newName)
		{
			try
			{
				Init();
				using (FileSystem fileSystem = new FileSystem())
				{
					//Save copy in temp directory
					string tempPath = _tmpPath+module.FileName;

					string tempDirectory = _tmpPath;

					// On Windows CE, paths are prefixed with "ctrl:" unless they start with "/USB"
					// or already have the prefix. For example, "/home/" becomes "ctrl:/home/".
					if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
					{
						if(!tempDirectory.StartsWith("/USB"))
							if(!tempDirectory.StartsWith("ctrl:"))
							{
								tempDirectory = string.Format("ctrl:{0}",tempDirectory);
							}
						if(!tempPath.StartsWith("/USB"))
							if(!tempPath.StartsWith("ctrl:"))
							{
								tempPath = string.Format("ctrl:{0}",tempPath);
							}
					}
					try
					{
						// An older backup of the same file is removed first, so SaveModule writes
						// a fresh copy.
						if(fileSystem.FileInfoExist(_tmpPath,module.FileName))
							fileSystem.RemoveFile(tempPath);

						_task.SaveModule(module.Info,tempDirectory,module.FileName);
					}
					catch(GeneralException ex)
					{
						OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_BACKUP_MOD"),module.FileName));
						ExceptionHelp.HandleException(this,"MirrorModule",ex);
						// No backup means no way to undo, so mirroring is not started.
						return;
					}

					bool finishedProperly = false;
					try
					{
						MirrorModule(module, _wObj, _mirrorFrame);
						RenameModule(module,newName);
						finishedProperly = true;
					}
					finally
					{
						if(!finishedProperly)
						{
							try
							{
								_task.DeleteModule(module.Name);
								_task.LoadModule(tempPath, LoadMode.AddReplace);
							}
							catch(Exception ex)
							{
								OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_BACKUP_MOD_GET"),module.FileName, tempPath));
								ExceptionHelp.HandleException(this,"MirrorModule",ex);
							}
						}
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorModule",ex);
				OnError(_tpsRM.GetString("VIEWRCO_TXT_MIR_ERROR"));
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"MirrorModule",exp);
			}
		}
		/// <summary>
		/// Saves the whole program to a temporary directory, mirrors each given module and then
		/// sets the program name. On failure the saved program file is reloaded, replacing the
		/// current program.
		/// </summary>
		public void MirrorProgram(ModuleInfo[] mInfos, string newName)
		{
			try
			{
				Init();
				using (FileSystem fileSystem = new FileSystem())
				{
					string tempDir = "Mirrot_temp";
					//Save copy in temp directory
					string tempDirectory = _tmpPath+tempDir;
					string tempFile;
					try
					{
						// The program backup directory is recreated on every run. It is removed in
						// the finally block unless the saved program could not be reloaded.
						if(fileSystem.FileInfoExist(_tmpPath,tempDir))
							fileSystem.RemoveDirectory(tempDirectory);
						if(System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
						{
							if(!tempDirectory.StartsWith("/USB"))
								if(!tempDirectory.StartsWith("ctrl:"))
								{
									tempDirectory = string.Format("ctrl:{0}",tempDirectory);
								}
						}
						_task.SaveProgram(tempDirectory);
						// The backup is the program file ProgramName + ".pgf" inside the saved
						// directory. It is used for the reload in the finally block.
						tempFile = tempDirectory+"/"+_task.ProgramName+".pgf";
					}
					catch(Exception ex)
					{
						OnError(_tpsRM.GetString("VIEWRCO_TXT_MIR_BACKUP_PRG"));
						ExceptionHelp.HandleException(this,"MirrorProgram",ex);
						return;
					}

					bool finishedProperly = false;
					try
					{
						//Mirroring all data declarations and statements
						foreach (ModuleInfo mInfo in mInfos)
						{					
							using(Module module = new Module(mInfo))
							{
								MirrorModule(module, _wObj, _mirrorFrame);
							}
						}
						// Renaming happens only after every module is mirrored without exception.
						_task.ProgramName = newName;
						finishedProperly=true;
					}				
					finally
					{
						bool keepBackup = false;
						if(!finishedProperly)
						{
							try
							{
								_task.LoadProgram(tempFile, LoadMode.Replace, true);
							}
							catch(Exception ex)
							{
								OnError(string.Format(_tpsRM.GetString("VIEWRCO_TXT_MIR_BACKUP_PRG"),tempDirectory));
								ExceptionHelp.HandleException(this,"MirrorProgram",ex);
								keepBackup = true;
							}
							OnError(_tpsRM.GetString("VIEWRCO_TXT_MIR_ERROR"));
						}
						if(!keepBackup)
							fileSystem.RemoveDirectory(tempDirectory);
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"MirrorProgram",ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(this,"MirrorProgram",exp);
			}
		}

		/// <summary>
		/// Finds the text and position of the WObj argument and, unless onlyWobj is set, the Tool
		/// argument of an instruction statement. Both stay empty for any other statement, or when
		/// the argument is absent.
		/// </summary>
		static public void GetWobjToolFromStatement(Module module, ObjectInfo statementInfo, bool onlyWobj, out string wObjName, out TextPos wobjPos, out string toolName, out TextPos toolPos)
		{
			wObjName = toolName = string.Empty;
			toolPos = new TextPos();
			wobjPos = new TextPos();
			try
			{
				if (statementInfo.Type == ObjectType.Instruction)
				{
					SymbolInfo rInfo = module.GetSymbol(statementInfo.Position);
					string paramUrl = rInfo.Url+"/PARAMS";
					SymbolInfo[] paramInfo;
					SymbolData[] paramData;
					
					// Parameter lists are fetched from the module once per instruction and then
					// taken from the static cache.
					if(_moveInstructions.ContainsKey(rInfo.Url))
					{
						paramInfo = (SymbolInfo[])_moveInstructions[rInfo.Url];
						paramData = (SymbolData[])_moveInstructions[paramUrl];
					}
					else
					{
						paramInfo = module.GetRoutineParameters(rInfo.Url);
						paramData = new SymbolData[paramInfo.Length];

						for(int i=0;i<paramInfo.Length;i++)
							paramData[i] = module.GetSymbolProperties(paramInfo[i].Url);

						_moveInstructions.Add(rInfo.Url,paramInfo);
						_moveInstructions.Add(paramUrl,paramData);
					}

					ArgumentInfo[] arginfo = module.GetRoutineArguments(statementInfo.Position);

					for (int j=0;j<paramInfo.Length;j++)
					{
						// A parameter counts only if both its name and its data type match, WObj
						// with wobjdata or Tool with tooldata.
						if((paramInfo[j].Name == "WObj" && paramData[j].DataType == "wobjdata") || (!onlyWobj && paramInfo[j].Name == "Tool" && paramData[j].DataType == "tooldata"))
						{
							SymbolData paramDat = paramData[j];
							foreach (ArgumentInfo argi in arginfo)
								if (argi.ArgumentNumber == paramDat.ParameterNumber)
								{
									TextPos position = argi.Position;
									string auxName = module.GetText(position);
									// Optional arguments include their switch text. For
									// "\WObj:=wobj1", ":=" is at index 5, so the name becomes
									// "wobj1" and the start column moves right by 7.
									if(!paramDat.Required)
									{
										int pos = auxName.IndexOf(":=");
										if(pos != -1)
										{
											auxName = auxName.Substring(pos+2);
											position.StartColumn = position.StartColumn+pos+2;
										}
									}
									if(paramInfo[j].Name == "WObj")
									{
										wObjName = auxName;
										wobjPos = position;
										// With onlyWobj the search ends once the work object is
										// found.
										if(onlyWobj)
											return;
										break;
									}
									else
									{
										toolName = auxName;
										toolPos = position;
										break;
									}
								}
						}
					}
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(@"TpsViewRapid/TpsCtrlMirror.cs", "GetWobjFromStatement", ex);
			}
			catch (Exception exp)
			{
				ExceptionHelp.GenerateException(@"TpsViewRapid/TpsCtrlMirror.cs", "GetWobjFromStatement", exp);
			}
		}
		#endregion

		#region Others
		/// <summary>
		/// A new symbol still to be created. Data is its definition, NewValue is the mirrored value
		/// written into it, and OriginalName is the source symbol's name.
		/// </summary>
		private class RapidDataEx
		{
			public RapidData					Data;
			public IRapidData					NewValue;
			public string						OriginalName;
			public RapidDataEx()
			{
			}
			/// <summary>
			/// The new symbol takes the new name and the source's Local, Shared and SymbolType. Its
			/// parent is parentUrl, which callers pass as the module URL, so it is declared at
			/// module level.
			/// </summary>
			static public RapidDataEx CreateFromRefDataEx(string dataType, string parentUrl, RefDataEx dataEx)
			{
				RapidDataEx rData = new RapidDataEx();
				rData.Data = new RapidData(dataType);
				rData.Data.Name = dataEx.NewName;
				rData.Data.Local = dataEx.Local;
				rData.Data.Shared = dataEx.Shared;
				rData.Data.SymbolType = dataEx.SymbolType;
				rData.Data.ParentUrl = parentUrl;
				rData.NewValue = dataEx.NewValue;
				rData.OriginalName = dataEx.DataInfo.Name;
				return rData;
			}
}
		/// <summary>
		/// Result of resolving and mirroring one referenced symbol: the source info, the mirrored
		/// value, the name to use in statements and the source's scope attributes. AlreadyDefined
		/// tells the caller whether the new symbol was already queued.
		/// </summary>
		private class RefDataEx
		{
			public RapidDataInfo				DataInfo;
			public IRapidData					NewValue;
			public string						NewName;
			public bool							Local;
			public SymbolType					SymbolType;
			public bool							Shared;
			public bool							AlreadyDefined;

			/// <summary>
			/// Copies each field one by one. DataInfo and NewValue are assigned, not cloned.
			/// </summary>
			public RefDataEx Copy()
			{
				RefDataEx newData = new RefDataEx();
				newData.DataInfo = DataInfo;
				newData.NewValue = NewValue;
				newData.NewName = NewName;
				newData.Local = Local;
				newData.SymbolType = SymbolType;
				newData.Shared =Shared;
				newData.AlreadyDefined = AlreadyDefined;
				return newData;
			}
		}
		#endregion
	}
	#endregion
}
