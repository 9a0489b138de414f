/*
 * Keeps layout variables in a stack of per-element scopes. PushContext creates each variable's
 * value from the data model, from a literal with {id} references, or from a wildcard listing, and
 * Pop discards the scope. Lookups and {id} substitution search from the innermost scope outward,
 * so inner definitions shadow outer ones. Wildcard variables make a scope repeat: callers call
 * Iterate until it returns false, and each step re-evaluates the variables defined after the one
 * that changed. Paths go through SubstituteVariables before they are resolved, so a path may
 * itself contain variable references, and snapshots copy the current values into a detached
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.HostCoreServer.Data;
using System.Reflection;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.LayoutEngine
{
	/// <summary>
	/// Manages the variable instances in the current tree element view.
	/// </summary>
	/// <remarks>
	/// Manages the variable instances (<see cref="VariableInstance"/>) of the variable definitions (<see cref="VariableDefinitionBase"/>)
	/// within a context (<see cref="VariableDefinitionBase.Context"/>) in a stack. Allows nesting of variables in different elements of the layout. Resolves the variable references in the calling code.
	/// </remarks>
	class VariableManager
	{
		/// <summary>
		/// Supplies the map from context names to root elements that GetWorkingElement searches.
		/// </summary>
		private readonly LayoutResolver layoutResolver;
		/// <summary>
		/// Fixed to en-US at construction, so the DisplayName and DisplayValue getters translate in
		/// that culture whatever the thread culture is.
		/// </summary>
		private readonly ITranslationContext translationContext;

		/// <summary>
		/// Holds one dictionary per PushContext, with the innermost on top. Enumerating a Stack
		/// runs from the top first, which gives the indexer its shadowing order.
		/// </summary>
		private readonly Stack<IDictionary<string, VariableInstance>> variableStack = new Stack<IDictionary<string, VariableInstance>>();
		/// <summary>
		/// Keyed by the stack depth after the push, with 1 for the outermost scope. It keeps each
		/// scope's instances in definition order, which Iterate and VariableUpdated rely on and
		/// which the scope dictionary does not guarantee.
		/// </summary>
		private readonly Dictionary<int, List<VariableInstance>> stackLevelOrder = new Dictionary<int, List<VariableInstance>>();
		/// <summary>
		/// Maps each depth to the enumerable instances being iterated. A key being present marks
		/// that Iterate has already started on that scope.
		/// </summary>
		private readonly Dictionary<int, List<EnumerableVariableInstance>> iteration = new Dictionary<int, List<EnumerableVariableInstance>>();

		internal VariableManager(LayoutResolver layoutResolver)
		{
			this.layoutResolver = layoutResolver;
			translationContext = TranslatorFactory.CreateTranslationContext("en-US");
		}

		/// <summary>
		/// Resolves a variable by id in the current stack context.
		/// </summary>
		internal VariableInstance this[string variableId]
		{
			// Searches the scopes innermost first, so a variable redefined in a nested element
			// hides the outer one. An unknown id throws InvalidLayoutException instead of
			// returning null.
			get
			{
				VariableInstance varInstance = null;
				foreach (IDictionary<string, VariableInstance> varInstances in variableStack)
				{
					if (varInstances.TryGetValue(variableId, out varInstance))
						return varInstance;
				}
				throw new InvalidLayoutException("Undefined layout variable: " + variableId);
			}
		}

		/// <summary>
		/// Indicates that the variable manager enters the definition of a new <see cref="XmlLayoutElement"/> (<see cref="TreeItemDefinition"/>, <see cref="CategoryDefinition"/> or <see cref="PropertyDefinition"/>).
		/// </summary>
		/// <param name="variables"></param>
		internal void PushContext(IList<VariableDefinitionBase> variables)
		{
			// The scope is pushed before its instances are created, so each definition can
			// reference variables defined earlier in the same list. Referencing a later one
			// throws, because it has not been added yet.
			IDictionary<string, VariableInstance> containerVariables = new Dictionary<string, VariableInstance>();
			variableStack.Push(containerVariables);

			stackLevelOrder[variableStack.Count] = new List<VariableInstance>(variables.Count);
			foreach (VariableDefinitionBase varDef in variables)
			{
				VariableInstance varInstance = this.CreateInstance(varDef);
				// Dictionary.Add throws ArgumentException when two definitions in one scope share
				// an id.
				containerVariables.Add(varDef.Id, varInstance);
				stackLevelOrder[variableStack.Count].Add(varInstance);
			}
		}


		/// <summary>
		/// Indicates that the variable manager leaves the definition of a <see cref="XmlLayoutElement"/> (<see cref="TreeItemDefinition"/>, <see cref="CategoryDefinition"/> or <see cref="PropertyDefinition"/>).
		/// </summary>
		internal void Pop()
		{
			// The depth-keyed entries are removed before the pop because the count used as the key
			// changes with the pop. A later push to the same depth therefore starts fresh.
			this.iteration.Remove(variableStack.Count);
			this.stackLevelOrder.Remove(variableStack.Count);
			variableStack.Pop();
		}

		/// <summary>
		/// Causes the enumerable variables to iterate through their variable value representation.
		/// </summary>
		internal bool Iterate()
		{
			// Works on the innermost scope only. Returns true while there is another combination
			// of wildcard values to process and false once they are exhausted. With no wildcard
			// variables, the first call returns true and the next returns false, giving exactly
			// one pass.
			int containerVarCount = variableStack.Count;
			bool initialIteration = false;
			List<EnumerableVariableInstance> managedVariables;
			if (!iteration.TryGetValue(containerVarCount, out managedVariables))
			{
				initialIteration = true;
				// The first call caches the scope's enumerable instances in definition order.
				// Later variables are advanced more often than earlier ones, as in nested loops.
				managedVariables = GetEnumerableVariableInstances(stackLevelOrder[containerVarCount]);
				iteration[containerVarCount] = managedVariables;
				if (managedVariables.Count == 0)
					return true;
			}

			// On later calls, a scope with no wildcards reaches this point, which ends its single
			// pass.
			int maxIt = managedVariables.Count;
			if (maxIt == 0)
				return false;

			// init at last index
			int i = managedVariables.Count - 1;
			// The first step advances each wildcard once, in order, and re-evaluates the variables
			// after it so that later wildcards see its new value. An empty representation stops
			// this step, and the search below resumes at the variable after the empty one, or at
			// the last one.
			if (initialIteration)
			{
				bool finished = true;
				for (int j = 0; j < maxIt; j++)
				{
					if (managedVariables[j].Representation.Count == 0)
					{
						// use last variable, continue loop next iteration
						i = Math.Min(j + 1, managedVariables.Count - 1);
						finished = false;
						break;
					}
					else
					{
						managedVariables[j].Iterate();
						this.VariableUpdated(managedVariables[j]);
					}
				}
				if (finished) return true;
			}

			// Advances the deepest variable that still can. After that, every later wildcard is
			// advanced once more; if any of them cannot advance, the same index is tried again. A
			// variable that can no longer advance hands over to the one before it, and when index
			// 0 is exhausted the scope is done.
			int varIndex = i;
			while (varIndex >= 0)
			{
				// iterate variable every time, if it is not completed loop is done
				if (managedVariables[varIndex].CanIterate())
				{
					bool finished = true;
					managedVariables[varIndex].Iterate();
					// Only the variable advanced here triggers VariableUpdated. That call rebuilds
					// the later wildcards, which the loop below then advances once without further
					// re-evaluation.
					this.VariableUpdated(managedVariables[varIndex]);

					for (int subIndex = varIndex + 1; subIndex < maxIt; subIndex++)
					{
						if (managedVariables[subIndex].CanIterate())
						{
							managedVariables[subIndex].Iterate();
						}
						else
						{
							finished = false;
							break;
						}
					}

					if (finished)
						return true;
				}
				else
				{
					// go to next lower variable
					varIndex--;
				}
			}

			return false;
		}

		#region Instantiation

		/// <summary>
		/// Chooses by definition type. Data model values and simple values become plain instances
		/// with a computed string, wildcards become enumerable instances over the matching element
		/// names, and any other type yields null.
		/// </summary>
		private VariableInstance CreateInstance(VariableDefinitionBase variable)
		{
			DataModelValue dataModelValueVarDef = variable as DataModelValue;
			if (dataModelValueVarDef != null)
				return new VariableInstance(variable, this.GetValue(dataModelValueVarDef));

			SimpleValue simpleValueVarDef = variable as SimpleValue;
			if (simpleValueVarDef != null)
				return new VariableInstance(variable, this.GetValue(simpleValueVarDef));

			DataModelWildcard dataModelWildcardVarDef = variable as DataModelWildcard;
			if (dataModelWildcardVarDef != null)
			{
				EnumerableVariableInstance enumerableVariableInstance = new EnumerableVariableInstance(variable);
				enumerableVariableInstance.Representation = this.ResolveDataModelWildcard(dataModelWildcardVarDef);
				enumerableVariableInstance.SetInitialValue();
				return enumerableVariableInstance;
			}

			return null;
		}

		#endregion

		#region DataModel Value Resolution

		/// <summary>
		/// Resolves the source element, reads the part selected by Getter and returns it as a
		/// string. An element that cannot be resolved, or is the wrong kind for the getter (value
		/// versus node), leaves the result null rather than throwing.
		/// </summary>
		private string GetValue(DataModelValue dataModelValueVarDef)
		{
			IWorkingValue workingValue;
			IWorkingNode workingNode;

			IWorkingElement workingElement = this.GetWorkingElement(dataModelValueVarDef.DataModelSource);
			string value = null;

			switch (dataModelValueVarDef.Getter)
			{
				case DataModelGetter.Name:
					if (workingElement != null)
					{
						value = workingElement.Name;
					}
					break;
				case DataModelGetter.DisplayName:
					if (workingElement != null)
					{
						value = (string) translationContext.Translate(workingElement, TranslatableProperty.Label);
					}
					break;
				case DataModelGetter.Value:
					// The value-based getters resolve the path again and need an IWorkingValue, so
					// a node here yields null.
					workingValue = GetWorkingElement(dataModelValueVarDef.DataModelSource) as IWorkingValue;
					if (workingValue != null)
					{
						value = workingValue.Value.ToString();
					}
					break;
				case DataModelGetter.DisplayValue:
					workingValue = GetWorkingElement(dataModelValueVarDef.DataModelSource) as IWorkingValue;
					if (workingValue != null)
					{
						value = (string) translationContext.Translate(workingValue, TranslatableProperty.Value);
					}
					break;
				case DataModelGetter.MinRangeValue:
					workingValue = GetWorkingElement(dataModelValueVarDef.DataModelSource) as IWorkingValue;
					if (workingValue != null)
					{
						// A MinMaxDoubleRange is read directly. Any other closed MinMaxRange<T> is
						// read through its MinValue property by reflection, because T is not known
						// here. Other range types leave the result null.
						IRange range = workingValue.Range;
						if (range != null)
						{
							const string minValue = "MinValue";

							MinMaxDoubleRange minMaxDoubleRange = range as MinMaxDoubleRange;
							if (minMaxDoubleRange != null)
							{
								value = minMaxDoubleRange.MinValue.ToString();
							}
							else if (range.GetType().IsGenericType &&
								range.GetType().GetGenericTypeDefinition() == typeof(MinMaxRange<>))
							{
								PropertyInfo pInfoMin = range.GetType().GetProperty(minValue);
								value = pInfoMin.GetValue(range, null).ToString();
							}
						}
					}
					break;
				case DataModelGetter.MaxRangeValue:
					workingValue = GetWorkingElement(dataModelValueVarDef.DataModelSource) as IWorkingValue;
					if (workingValue != null)
					{
						IRange range = workingValue.Range;
						if (range != null)
						{
							const string maxValue = "MaxValue";
							MinMaxDoubleRange minMaxDoubleRange = range as MinMaxDoubleRange;
							if (minMaxDoubleRange != null)
								value = minMaxDoubleRange.MaxValue.ToString();
							else if (range.GetType().IsGenericType &&
								range.GetType().GetGenericTypeDefinition() == typeof(MinMaxRange<>))
							{
								PropertyInfo pInfoMax = range.GetType().GetProperty(maxValue);
								value = pInfoMax.GetValue(range, null).ToString();
							}
						}
					}
					break;
				case DataModelGetter.Unit:
					workingValue = GetWorkingElement(dataModelValueVarDef.DataModelSource) as IWorkingValue;
					if (workingValue != null)
						value = workingValue.Unit;
					break;
				case DataModelGetter.ChildrenCount:
					workingNode = GetWorkingElement(dataModelValueVarDef.DataModelSource) as IWorkingNode;
					if (workingNode != null)
					{
						value = workingNode.Count.ToString();
					}
					break;
				case DataModelGetter.SortingValue:
					if (workingElement != null)
					{
						// Gives the position in a sorted parent, for example "2" for the third
						// child. An unsorted parent gives an empty string, while an unresolved
						// element stays null.
						IWorkingSortedNode parent = workingElement.Parent as IWorkingSortedNode;
						if (parent != null)
						{
							value = parent.IndexOf(workingElement).ToString();
						}
						else
						{
							value = string.Empty;
						}
					}
					break;
			}

			// custom string formatting
			if (value != null && dataModelValueVarDef.StringModifier != null)
			{
				// The modifier is a public static method that takes the value string. If the
				// method is not found, the value passes through unchanged. If it throws or returns
				// a non-string, the exception is swallowed and the unmodified value is kept.
				MethodInfo formattingMethod = GetCustomStringModifier(dataModelValueVarDef.StringModifier);
				if (formattingMethod != null)
				{
					try
					{
						value = (string) formattingMethod.Invoke(null, new object[] {value});
					}
					catch (Exception)
					{
						// do nothing if invoke fails
					}
				}
			}

			return value;
		}

		#endregion

		#region Simple Value Resolution

		private string GetValue(SimpleValue simpleValue)
		{
			// Literal text with {id} references replaced by the current values of the visible
			// variables. For example, "Ch{n}" with n = "3" gives "Ch3".
			return this.SubstituteVariables(simpleValue.Value);
		}

		#endregion

		#region DataModel Wildcard Resolution
		/// <summary>
		/// Resolves wildcard data model mappings in the layout, used to build up multi instance variables.
		/// </summary>
		/// <param name="dataModelWildcard">The wildcard has to be in the last path element, not including slash (\).</param>
		private List<string> ResolveDataModelWildcard(DataModelWildcard dataModelWildcard)
		{
			// Splits the substituted path at its last backslash into a parent node path and a
			// pattern. It then keeps the parent's child names that start with the text before the
			// token and end with the text after it. Example with token *: .\Inputs\In*Gain gives
			// parent .\Inputs\, left In and right Gain, so In1Gain and In2Gain match. A path
			// without a backslash uses the context root.
			List<string> names = new List<string>();

			string wildcard = dataModelWildcard.WildcardToken;
			string path = dataModelWildcard.DataModelSource.Path;

			path = this.SubstituteVariables(path);

			// split for resolving
			int lastIndexOfSlash = path.LastIndexOf("\\");
			// wildcard path = all indexes up until last \. At least .\   or data model root \
			string wildcardPath = path.Substring(0, lastIndexOfSlash + 1);
			// wildcard element branch = from last \ up until end
			string wildcardElem = path.Substring(lastIndexOfSlash + 1);
			// left and right branch (in syntax [a]WILDCARD[b])
			string left = wildcardElem.Substring(0, wildcardElem.IndexOf(wildcard));
			string right = wildcardElem.Substring(wildcardElem.IndexOf(wildcard) + wildcard.Length);

			// A parent that cannot be resolved, or that is not a node, yields an empty list, so
			// the enumerable variable gets no entries.
			IWorkingNode node = GetWorkingElement(new DataModelSource(dataModelWildcard.DataModelSource.Context, wildcardPath)) as IWorkingNode;
			if (node == null) return names;

			foreach (string elemName in node.Names)
			{
				// Matching is by prefix and suffix only, so an empty middle such as InGain also
				// matches. Disabled elements and elements of the wrong kind are skipped, and the
				// result follows the order of node.Names.
				if (elemName.StartsWith(left) && elemName.EndsWith(right))
				{
					// check if element is of correct type and enabled

					switch (dataModelWildcard.ElementType)
					{
						case DataModelElementType.All:
							{
								IWorkingElement we;
								if (node.TryGetElement(elemName, out we) && we.Enabled)
									names.Add(elemName);
							}
							break;
						case DataModelElementType.NodesOnly:
							{
								IWorkingNode workingNode;
								if (node.TryGetNode(elemName, out workingNode) && workingNode.Enabled)
								{
									names.Add(elemName);
								}
							}
							break;
						case DataModelElementType.ValuesOnly:
							{
								IWorkingValue workingValue;
								if (node.TryGetValue(elemName, out workingValue) && workingValue.Enabled)
								{
									names.Add(elemName);
								}
							}
							break;
					}
				}
			}
			return names;
		}
		#endregion

		#region Variable Reference Substitution

		/// <summary>
		/// Repeatedly takes the text between the first { and the first }, looks it up through the
		/// indexer, and replaces every occurrence of that reference, until no { remains. A
		/// substituted value that contains { is processed again. An unknown id throws
		/// InvalidLayoutException, and the first } must follow the first {.
		/// </summary>
		internal string SubstituteVariables(string variableString)
		{
			VariableInstance variableInstance;
			do
			{
				if (this.TryGetNextVariableInstance(variableString, out variableInstance))
				{
					variableString = variableString.Replace("{" + variableInstance.Variable.Id + "}", variableInstance.Value);
				}
			} while (variableInstance != null);

			return variableString;
		}

		private bool TryGetNextVariableInstance(string str, out VariableInstance varInstance)
		{
			if (str.Contains("{"))
			{
				String varId = str.Substring(str.IndexOf("{") + 1, str.IndexOf("}") - str.IndexOf("{") - 1);
				varInstance = this[varId];
				return true;
			}
			varInstance = null;
			return false;
		}

		/// <summary>
		/// Keeps the input order, so Iterate's nesting follows definition order.
		/// </summary>
		internal static List<EnumerableVariableInstance> GetEnumerableVariableInstances(IList<VariableInstance> varInstances)
		{
			List<EnumerableVariableInstance> enumVariables = new List<EnumerableVariableInstance>();
			foreach (VariableInstance varInst in varInstances)
			{
				EnumerableVariableInstance enumVarInst = varInst as EnumerableVariableInstance;
				if (enumVarInst != null)
				{
					enumVariables.Add(enumVarInst);
				}
			}
			return enumVariables;
		}
		#endregion

		#region ReEvaluation

		/// <summary>
		/// Re-evaluates every variable defined after the updated one in the innermost scope,
		/// rebuilding wildcards, so values and wildcard lists that reference it follow the change.
		/// Earlier variables and outer scopes are untouched. An instance that is not in this scope
		/// gives IndexOf -1, which re-evaluates the whole scope.
		/// </summary>
		internal void VariableUpdated(VariableInstance updatedVariableInstance)
		{
			List<VariableInstance> varInstances = this.stackLevelOrder[variableStack.Count];
			int ownIndex = varInstances.IndexOf(updatedVariableInstance);
			for (int i = ownIndex + 1; i < varInstances.Count; i++)
			{
				this.ReEvaluate(varInstances[i], true);
			}
		}

		/// <summary>
		/// Recomputes the instance in place, so references held elsewhere see the new value. A
		/// wildcard is rebuilt only when resetWildcards is true: a fresh instance supplies the new
		/// name list, then Reset and SetInitialValue restart it and discard its iteration position.
		/// </summary>
		private void ReEvaluate(VariableInstance varInstance, bool resetWildcards)
		{
			DataModelValue dataModelValueVarDef = varInstance.Variable as DataModelValue;
			if (dataModelValueVarDef != null)
			{
				varInstance.Value = this.GetValue(dataModelValueVarDef);
				return;
			}

			SimpleValue simpleValueVarDef = varInstance.Variable as SimpleValue;
			if (simpleValueVarDef != null)
			{
				varInstance.Value = this.GetValue(simpleValueVarDef);
				return;
			}

			DataModelWildcard dataModelWildcardVarDef = varInstance.Variable as DataModelWildcard;
			if (dataModelWildcardVarDef != null)
			{
				// only reset if overall reset is true and variable is not an enumerable choice
				if (resetWildcards)
				{
					EnumerableVariableInstance enumerableVariableInstance = (EnumerableVariableInstance)varInstance;
					EnumerableVariableInstance newInstance = (EnumerableVariableInstance)CreateInstance(dataModelWildcardVarDef);
					enumerableVariableInstance.Representation = newInstance.Representation;
					enumerableVariableInstance.Reset();
					enumerableVariableInstance.SetInitialValue();
				}
				return;
			}
		}

		/// <summary>
		/// Reevaluates all variables in context.
		/// </summary>
		internal void ReEvaluate()
		{
			// Walks the depths from 1 (outermost) upward, so inner variables are computed from
			// already refreshed outer ones. Wildcards keep their lists and positions.
			for (int i = 0; i < variableStack.Count; i++)
			{
				foreach (VariableInstance variableInstance in this.stackLevelOrder[i + 1])
				{
					this.ReEvaluate(variableInstance, false);
				}
			}
		}
		#endregion

		#region Snaphsot

		/// <summary>
		/// Returns a deep copy of this <see cref="VariableManager"/>.
		/// </summary>
		internal VariableManager CreateSnapshot()
		{
			// Rebuilds the scopes outermost first, because ToArray lists the stack top first, and
			// skips scopes with no variables. Each copy is a plain VariableInstance holding the
			// current value, so wildcard lists and iteration state are not carried over. Depth
			// keys in the copy count only the scopes that were copied.
			VariableManager variableManager = new VariableManager(this.layoutResolver);
			IDictionary<string, VariableInstance>[] reversedVariableStack = this.variableStack.ToArray();
			for (int i = reversedVariableStack.Length - 1; i >= 0; i--)
			{
				if (reversedVariableStack[i].Count > 0)
				{
					IDictionary<string, VariableInstance> stackLevel = new Dictionary<string, VariableInstance>();
					foreach (var variable in reversedVariableStack[i])
					{
						VariableInstance varInstance = new VariableInstance(variable.Value.Variable, variable.Value.Value);
						stackLevel.Add(variable.Key, varInstance);
					}
					variableManager.variableStack.Push(stackLevel);
					// Maps the source depth (Length - i, which is 1 for the outermost scope) to
					// the copied instances by id, keeping definition order.
					variableManager.stackLevelOrder[variableManager.variableStack.Count] = this.stackLevelOrder[reversedVariableStack.Length - i].Select(instance => stackLevel[instance.Variable.Id]).ToList();
				}
			}
			return variableManager;
		}

		/// <summary>
		/// Builds a string representation of this <see cref="VariableManager"/>.
		/// </summary>
		internal string CreateSnapshotString()
		{
			// Lists the values innermost scope first, joined by ", " within a scope and " # "
			// between scopes. For example, an inner scope a, b over an outer scope c gives "a, b #
			// c", and an empty stack gives an empty string.
			string snapshotString = String.Empty;
			bool anyStackLevel = false;
			bool anyVariable;
			foreach (var stackLevel in this.variableStack)
			{
					anyStackLevel = true;
					anyVariable = false;
					foreach (VariableInstance varInstance in stackLevel.Values)
					{
						anyVariable = true;
						snapshotString += varInstance.Value + ", ";
					}
					if (anyVariable)
						snapshotString = snapshotString.Substring(0, snapshotString.Length - 2); // remove last comma and blank
				snapshotString += " # ";
			}
			if (anyStackLevel)
				snapshotString = snapshotString.Substring(0, snapshotString.Length - 3);
			return snapshotString;
		}
		#endregion

		private static MethodInfo GetCustomStringModifier(CustomActionSource customAction)
		{
			// TypeName is resolved with Type.GetType, and a type or method that is not found
			// yields null. GetValue then leaves the value unchanged.
			Type modifierType = customAction.TypeName == null ? null : Type.GetType(customAction.TypeName);
			return modifierType == null ? null : modifierType.GetMethod(customAction.ActionId, BindingFlags.Public | BindingFlags.Static);
		}

		#region DataModel Resolution
		
		/// <summary>
		/// Looks up the context root in the resolver's data, then looks up the substituted and
		/// trimmed path below it. An unknown context or path yields null, and an empty path returns
		/// the root itself as a node. A non-empty path requires the root to be an IWorkingNode.
		/// </summary>
		internal IWorkingElement GetWorkingElement(DataModelSource dataModelSource)
		{
			string contextId = dataModelSource.Context;
			string dataModelPath = TrimPath(this.SubstituteVariables(dataModelSource.Path));
			IWorkingElement dataModelRoot;
			if (!layoutResolver.Data.TryGetValue(contextId, out dataModelRoot))
				return null;
			
			IWorkingNode node = dataModelRoot as IWorkingNode;
			if (!String.IsNullOrEmpty(dataModelPath))
			{
				IWorkingElement dataModelNode;
				if (!node.TryGetElement(dataModelPath, out dataModelNode))
					return null;
				return dataModelNode;
			}
			else
			{
				return node;
			}
		}

		/// <summary>
		/// Collapses doubled backslashes, then drops one leading .\ and one trailing backslash. For
		/// example, .\Rack\\Ch1\ becomes Rack\Ch1, and .\ becomes empty, which GetWorkingElement
		/// treats as the root.
		/// </summary>
		internal static string TrimPath(string path)
		{
			while (path.Contains("\\\\"))
			{
				path = path.Replace("\\\\", @"\");
			}
			if (path.IndexOf(@".\") == 0)
			{
				path = path.Substring(2);
			}
			if (!String.IsNullOrEmpty(path))
			{
				if (path.LastIndexOf("\\") == path.Length - 1)
				{
					path = path.Substring(0, path.Length - 1);
				}
			}
			return path;
		}

		#endregion
	}
}
