/*
 * Maps sensor type paths to factory delegates, so that a sensor type name given as text can become
 * an ISensor instance. A path joins with dots the class names from the topmost base that
 * implements ISensor down to the type itself. Lookup falls back to shorter prefixes until it finds
 * a registered path. The static constructor registers four built-in sensors. More can be added
 * with a delegate or by reflection, and each path can be registered only once.
 */
namespace Evritix.Library.Sensors
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Text;

    #endregion

    public static class SensorBindings
    {
        #region Fields

        /// <summary>
        /// Keys use short class names only, so two sensor classes whose name chains match share a
        /// key, and the second registration throws.
        /// </summary>
        private static readonly Dictionary<string, Func<MobileDevice, string, bool, ISensor>> Sensors = new Dictionary<string, Func<MobileDevice, string, bool, ISensor>>();
        #endregion

        #region Constructors and Destructors

        static SensorBindings()
        {
            RegisterSensor<RotationVector>((md, ident, active) => new RotationVector(md, ident, active));
            RegisterSensor<Accelerometer>((md, ident, active) => new Accelerometer(md, ident, active));
            RegisterSensor<Orientation>((md, ident, active) => new Orientation(md, ident, active));
            RegisterSensor<Gyroscope>((md, ident, active) => new Gyroscope(md, ident, active));
        }

        #endregion

        #region Public Methods
        [SuppressMessage(
            "Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public static void RegisterSensor<T>() where T : ISensor
        {
            string typePath = GetTypePath<T>();
            if (Sensors.ContainsKey(typePath))
            {
                throw new ArgumentException("Cannot rebind already registered sensor path " + typePath);
            }

            // Looks for a public instance constructor that takes exactly a MobileDevice, a string
            // and a bool, in that order. The stored delegate invokes it by reflection each time a
            // sensor is created.
            var ctor = typeof(T).GetConstructor(new[] { typeof(MobileDevice), typeof(string), typeof(bool) });
            if (ctor == null)
            {
                throw new ArgumentException("Sensor has no compatible public constructor");
            }

            Sensors.Add(
                typePath, 
                (mobileDevice, identifier, active) => (ISensor)ctor.Invoke(new object[] { mobileDevice, identifier, active }));
        }

        public static void RegisterSensor<T>(Func<MobileDevice, string, bool, ISensor> constructor) where T : ISensor
        {
            string typePath = GetTypePath<T>();
            if (Sensors.ContainsKey(typePath))
            {
                throw new ArgumentException("Cannot rebind already registered sensor path " + typePath);
            }

            Sensors.Add(typePath, constructor);
        }
        #endregion

        #region Methods
        [SuppressMessage(
            "Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        private static string GetTypePath<T>() where T : ISensor
        {
            Type typeRef = typeof(T);
            Type interfaceRef = typeof(ISensor);
            var name = new StringBuilder(typeRef.Name);

            // Starting from the base type, each ancestor that still implements ISensor is put in
            // front. The loop stops at the first one that does not, such as object. Example: if C
            // derives from B, and B derives from A, which implements ISensor, the result is A.B.C.
            typeRef = typeRef.BaseType;
            while (interfaceRef.IsAssignableFrom(typeRef))
            {
                name.Insert(0, ".").Insert(0, typeRef.Name);

                typeRef = typeRef.BaseType;
            }

            return name.ToString();
        }

        internal static ISensor GetSensor(string typePath, MobileDevice md, string identifier, bool isActive)
        {
            // Tries the most specific path first and then removes the last segment: A.B.C, then
            // A.B, then A. When nothing is left it throws, so an unregistered subclass gets the
            // factory of its nearest registered ancestor.
            while (!string.IsNullOrEmpty(typePath))
            {
                if (Sensors.ContainsKey(typePath))
                {
                    return Sensors[typePath](md, identifier, isActive);
                }

                typePath = typePath.Contains(".") ?
                    typePath.Substring(0, typePath.LastIndexOf('.')) :
                    string.Empty;
            }

            throw new ArgumentException("No class available for specified sensor type.");
        }
        #endregion
    }
}
