/*
 * Maps a requested type to a registered substitute and creates an instance by reflection, so an
 * implementation can be swapped without changing the code that asks for it.
 */
using System;
using System.Collections.Generic;

namespace FenbeRex.ZendaNex
{
    using IocContainerTypesConversionDictionary = System.Collections.Generic.Dictionary<Type,Type>;

    public class IocContainer
    {
        private IocContainerTypesConversionDictionary m_TypesConversionDictionary;

        public IocContainer()
        {
            m_TypesConversionDictionary = new IocContainerTypesConversionDictionary();
        }

        /// <summary>
        /// Types with no registration are created as themselves. Activator needs a public
        /// parameterless constructor, and the cast to T throws InvalidCastException if the created
        /// type is not a T.
        /// </summary>
        public T CreateInstance<T>(Type a_ObjectType)
        {
            Type l_TypeToCreate = null;

            if (m_TypesConversionDictionary.ContainsKey(a_ObjectType))
            {
                l_TypeToCreate = m_TypesConversionDictionary[a_ObjectType];
            }
            else
            {
                l_TypeToCreate = a_ObjectType;
            }

            return (T)System.Activator.CreateInstance(l_TypeToCreate);
        }

        /// <summary>
        /// The first registration wins: a later call for the same source is silently ignored rather
        /// than overwriting it. Call CleanTypes before registering a different substitute.
        /// </summary>
        public void RegistrationTypes(Type a_Source, Type a_Substitute)
        {
            if (m_TypesConversionDictionary.ContainsKey(a_Source))
            {
                return;
            }

            m_TypesConversionDictionary.Add(a_Source, a_Substitute);
        }

        public void CleanTypes()
        {
            if (m_TypesConversionDictionary != null)
            {
                m_TypesConversionDictionary.Clear();
            }
        }
    }
}
