using System;
using System.Collections.Generic;
using XDOP.Core;

namespace XDOP.Level2 {
  /// <summary>
  /// Easy to use class that represents a service action.
  /// </summary>
  public class ServiceAction {
    /// <summary>
    /// Name of the action.
    /// </summary>
    private String name;
    /// <summary>
    /// Index of the action.
    /// </summary>
    private Int32 index;
    /// <summary>
    /// Contians the arguments sent to the service.
    /// </summary>
    private List<Level2Argument> inArgs;
    /// <summary>
    /// Contians the arguments returned from the service.
    /// </summary>
    private List<Level2Argument> outArgs;

    /// <summary>
    /// Gets a list of the service's out arguments.
    /// </summary>
    /// <value>A list of the service's out arguments.</value>
    public List<Level2Argument> OutArgs {
      // Returns the live list, so out arguments are added by changing it directly. The list is
      // never null after construction.
      get {
        return this.outArgs;
      }
    }

    /// <summary>
    /// Gets a list of the service's in arguments.
    /// </summary>
    /// <value>A list of the service's in arguments.</value>
    public List<Level2Argument> InArgs {
      // Returns the live list, which callers fill with the arguments sent to the service.
      get {
        return this.inArgs;
      }
    }

    /// <summary>
    /// Gets or sets the index of the action.
    /// </summary>
    /// <value>The index of the action.</value>
    public Int32 Index {
      get {
        return this.index;
      }
      set {
        this.index = value;
      }
    }
    /// <summary>
    /// Gets or sets the name of the action.
    /// </summary>
    /// <value>The name of the action.</value>
    public String Name {
      get {
        return this.name;
      }
      set {
        this.name = value;
      }
    }
    /// <summary>
    /// Initializes a new instance of the ServiceAction class.
    /// </summary>
    public ServiceAction(String name, Int32 index) {
      this.Name = name;
      this.Index = index;
      // Both lists start empty, so InArgs and OutArgs are never null even before any argument is
      // added.
      inArgs = new List<Level2Argument>();
      outArgs = new List<Level2Argument>();
    }
  }
}
